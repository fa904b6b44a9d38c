/*
 * Holds an ID and a name that only code inside the class can set.
 */
using System.Windows;
using System.Windows.Controls;

namespace KioskUI
{
    public class ProductCategory
    {
        public int ID { get; private set; }
        public string Name { get; private set; }

        public ProductCategory() { }
    }
}
