/*
 * Reads CPU identification from the native processor query and reports whether the vendor string
 * is GenuineIntel.
 */
using DSACoreInterop;

namespace DSAArcDetect64.Models
{
    public class Processor
    {
        private const string VendorIntel = "GenuineIntel";
   
        private Config Config { get; set; }

        protected global::DSACoreInterop.Processor ProcessorNative { get; set; }

        public Processor(Config config)
        {
            this.Config = config;
            ProcessorNative = new global::DSACoreInterop.Processor();
        }

        /// <summary>
        /// Is the processor from Intel.
        /// </summary>
        public bool IsIntelProcessor(out string vendor, out string brand, out int family, out int model)
        {
            var details = ProcessorNative.GetProcessorDetails();
            vendor = details.Vendor;
            brand = details.Brand;
            family = details.Family;
            model = details.Model;
            // All four out values are set whatever the result. The comparison is exact and
            // case-sensitive, so any other vendor text returns false.
            return 0 == string.Compare(vendor, VendorIntel);
        }
    }
}
