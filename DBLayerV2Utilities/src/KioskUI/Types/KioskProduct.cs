/*
 * Kiosk product that adds barcodes and a client ID to the base Product; both can only be set from
 * outside through setData.
 */
using SeltaDor;


namespace KioskUI.Types
{
	public class KioskProduct : Product
	{
		public KioskProduct()
		{
			
		}

		public void setData(string name, string id, string description,string clientid, string [] barcodes)
		{
            Name = name;
            ID = id;
            Description = description;
			ClientID = clientid;
			// A null barcode array becomes an empty one, so Barcodes is never null after setData;
			// before setData is called it is still null.
			if(barcodes == null)
				Barcodes = new string[] { };
			else
				Barcodes = barcodes;


		}
				
		public string[] Barcodes { get; protected set; }
		public string ClientID { get; private set; }
	}
}
