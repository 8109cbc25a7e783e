/*
 * Plain payload shapes for a virtual visit, with pet info nested in the visit; having no
 * JsonProperty attributes, Newtonsoft binds their keys by property name.
 */
using Newtonsoft.Json;
namespace PrideNix.DesktopApp.Core.Models
{
    public class VirtualVisitPetInfo
    {
        public string id { get; set; }
        public string Name { get; set; }
    }

    public class VirtualVisitPayload
    {
        public string id { get; set; }
        public VirtualVisitPetInfo petInfo { get; set; }
        public string name { get; set; }
        public string firstName { get; set; }
        public string cellPhone { get; set; }
        public string email { get; set; }
    }

}
