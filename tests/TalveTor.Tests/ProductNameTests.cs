/*
 * Checks the product names of one attached dongle after the product manager renames and orders
 * them, with the OEM filter on and off. DongleWith writes a single dongle file that already holds
 * the product inLab Stack 4.0 and appends one product line per given name. Names reads the texts
 * back in their order.
 */
using System.Linq;
using NASDongle;
using TalveTor.ProductFilter;
using Xunit;

namespace TalveTor.Tests
{
    /// <summary>The product names that the dongle information step shows.</summary>
    [Collection("Program")]
    public class ProductNameTests
    {
        private static SiCASDongle DongleWith(params string[] products)
        {
            Program.AttachDongles("6.0");
            System.IO.File.AppendAllLines(System.IO.Path.Combine(Program.DongleFolder, "0.dongle"), products.Select(p => "product=102:" + p));
            return SiCASDongle.GetAttachedDongles().Single();
        }

        private static string[] Names(SiCASDongle dongle)
        {
            return dongle.FirmCodeItems.Products.Select(p => p.Text).ToArray();
        }

        [Fact]
        public void WithTheOemFilterAuthorisedProductsAreRenamedAndListedFirst()
        {
            SiCASDongle dongle = DongleWith("Other A", "SBL 12", "Other B", "inLab Stack SW 4.0", "Lab SBL 5");
            // The filtered manager goes into the global LanreLixGlobals.ProductMngr, so the
            // finally block puts an unfiltered one back for the other tests.
            LanreLixGlobals.ProductMngr = ProductManager.CreateInstance(true, false);
            try
            {
                LanreLixGlobals.ProductMngr.UpdateProductNames(dongle);
            }
            finally
            {
                LanreLixGlobals.ProductMngr = ProductManager.CreateInstance(false, false);
            }

            Assert.Equal(new[] { "Brain CAM MC XL", "SBL 12", "Brain CAM MC XL", "SBL 5", "License 1", "License 2" }, Names(dongle));
        }

        [Fact]
        public void WithoutTheFilterTheProductsAreSortedByName()
        {
            SiCASDongle dongle = DongleWith("SBL 12", "Other A");

            Assert.False(LanreLixGlobals.ProductMngr.IsFilterEnabled);
            LanreLixGlobals.ProductMngr.SortProductNames(dongle);

            // An ordinal comparison would put the lower-case inLab after Other and SBL, so this
            // order expects a comparison that is not ordinal, such as one ignoring case.
            Assert.Equal(new[] { "inLab Stack 4.0", "Other A", "SBL 12" }, Names(dongle));
        }
    }
}
