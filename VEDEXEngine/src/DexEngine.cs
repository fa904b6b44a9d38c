using System;
using System.Collections.Generic;
using SeltaDor;

namespace VEDEXEngine
{
    /// <summary>
    /// Holds the machines that DEX data is gathered for: the current machine, the cache of all
    /// machines and the products that stand on no machine's planogram.
    /// </summary>
    public class DexEngine<TProduct, TPlanogramProduct>
        where TProduct : Product, new()
        where TPlanogramProduct : PlanogramProduct<TProduct>, new()
    {
        public bool Enabled { get; set; }
        public List<TPlanogramProduct> ExtraProducts { get; private set; }
        public DexableMachine<TProduct, TPlanogramProduct>[] MachineCache { get; set; }
        public DexableMachine<TProduct, TPlanogramProduct> Machine { get; set; }

        public DexEngine()
        {
            ExtraProducts = new List<TPlanogramProduct>();
            MachineCache = new DexableMachine<TProduct, TPlanogramProduct>[0];
        }
    }
}
