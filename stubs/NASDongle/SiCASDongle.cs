// Stand-in for the maker's NASDongle library (a hardware device, not rebuilt here). An attached
// dongle is a text file "*.dongle" in the folder that the environment variable NASDONGLE_DIR
// names (default: the folder "Dongles" beside the program), with lines such as
//   serial=3-1234567
//   firmware=6.80
//   product=101:inLab Stack 4.0      (firm code, then product name)
// Removing the file is pulling the dongle.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NASDongle
{
    public class SiCASDongle
    {
        public const string FolderVariable = "NASDONGLE_DIR";
        private const string SerialKey = "serial=";
        private const string FirmwareKey = "firmware=";
        private const string ProductKey = "product=";

        private readonly string _file;

        public struct ProductItem
        {
            public string Text { get; set; }
        }

        public class FirmCodeItemCollection
        {
            public List<ProductItem> Products { get; } = new List<ProductItem>();
        }

        private SiCASDongle(string file)
        {
            _file = file;
            FirmCodeItems = new FirmCodeItemCollection();
            foreach (string line in File.ReadAllLines(file))
            {
                if (line.StartsWith(SerialKey)) SerialNumber = line.Substring(SerialKey.Length);
                else if (line.StartsWith(FirmwareKey)) FirmwareVersion = new Version(line.Substring(FirmwareKey.Length));
                else if (line.StartsWith(ProductKey)) FirmCodeItems.Products.Add(new ProductItem { Text = ProductName(line) });
            }
        }

        public string SerialNumber { get; private set; }

        public Version FirmwareVersion { get; private set; }

        public FirmCodeItemCollection FirmCodeItems { get; private set; }

        /// <summary>The dongles attached now, in the order of their serial numbers.</summary>
        public static List<SiCASDongle> GetAttachedDongles()
        {
            string folder = Environment.GetEnvironmentVariable(FolderVariable);
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dongles");
            }
            if (!Directory.Exists(folder))
            {
                return new List<SiCASDongle>();
            }
            return Directory.GetFiles(folder, "*.dongle").Select(f => new SiCASDongle(f)).OrderBy(d => d.SerialNumber, StringComparer.Ordinal).ToList();
        }

        /// <summary>The dongle's context for the given firm codes: its serial and the products it holds under them.</summary>
        public string getFileBuffer(uint[] firmCodes)
        {
            var context = new List<string> { SerialKey + SerialNumber };
            string[] lines = File.ReadAllLines(_file);
            foreach (uint firmCode in firmCodes)
            {
                string prefix = ProductKey + firmCode + ":";
                context.Add("firmcode=" + firmCode);
                context.AddRange(lines.Where(l => l.StartsWith(prefix)));
            }
            return string.Join(Environment.NewLine, context);
        }

        /// <summary>Writes the products of an activation data block into the dongle it was made for.</summary>
        public bool doActivateKey(string datablock)
        {
            string[] lines = datablock.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (!lines.Contains(SerialKey + SerialNumber))
            {
                return false;
            }
            string[] products = lines.Where(l => l.StartsWith(ProductKey)).ToArray();
            File.AppendAllLines(_file, products);
            FirmCodeItems.Products.AddRange(products.Select(l => new ProductItem { Text = ProductName(l) }));
            return true;
        }

        /// <summary>Writes the given firmware into the dongle.</summary>
        public bool doUpdateFirmware(Version firmware)
        {
            var lines = File.ReadAllLines(_file).Where(l => !l.StartsWith(FirmwareKey)).ToList();
            lines.Insert(0, FirmwareKey + firmware);
            File.WriteAllLines(_file, lines);
            FirmwareVersion = firmware;
            return true;
        }

        private static string ProductName(string line)
        {
            string product = line.Substring(ProductKey.Length);
            return product.Substring(product.IndexOf(':') + 1);
        }
    }
}
