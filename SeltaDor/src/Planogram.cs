/*
 * Holds a planogram's ID and its products in a private list, which the public constructor creates
 * empty and the Products property hands out as an array.
 */
using System.Collections.Generic;
using System.Linq;

namespace SeltaDor
{
    public class Planogram<PL,PR> where PL : PlanogramProduct<PR>,new() where PR : Product,new()
    {
        List<PL> _products;
        public virtual PL[] Products
        {
            // ToArray builds a new array on each call, so changes to the returned array leave the
            // stored list unchanged.
            get { return _products.ToArray(); }
        }

        public string PlanogramID
        {
            get;
            private set;
        }
        /// <summary>
        /// No default for Planogram
        /// </summary>
        private Planogram():base()
        {
            

        }
        /// <summary>
        /// Default ctor for Planogram
        /// </summary>
        /// <param name="ID"></param>
        public Planogram(string ID)
        {
            PlanogramID = ID;
            _products = new List<PL>();
        }
    }
}
