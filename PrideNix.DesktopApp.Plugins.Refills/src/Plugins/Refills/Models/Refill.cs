/*
 * Refill data used both as the type that the API responses are deserialized into and as the shape
 * of refill notification data. IRefill lists the client, pet and prescription fields, and Refill
 * implements it with plain auto-properties.
 */
namespace PrideNix.DesktopApp.Plugins.Refills.Models
{
    public interface IRefill
    {
        string RefillId { get; set; }
        string ClientName { get; set; }
        string ClientEmail { get; set; }
        string ClientMobile { get; set; }
        string PetName { get; set; }
        string PetSpecies { get; set; }

        string PetBreed { get; set; }

        string RxId { get; set; }

        string RxDescription { get; set; }

        string RxInstructions { get; set; }

        string RxComment { get; set; }

        /// <summary>
        /// RxQuantity is decimal, so fractional quantities are kept; every id is a string.
        /// </summary>
        decimal RxQuantity { get; set; }

        string ClientId { get; set; }

        string PersonId { get; set; }
    }

    public class Refill: IRefill
    {
        /// <summary>
        /// The notification type key named in RefillsController's notification filter attribute.
        /// </summary>
        public const string NotificationType = "RxRefill";

        public string RefillId { get; set; }
        public string ClientName { get; set; }
        public string ClientEmail { get; set; }
        public string ClientMobile { get; set; }
        public string PetName { get; set; }
        public string PetSpecies { get; set; }

        public string PetBreed { get; set; }

        public string RxId { get; set; }

        public string RxDescription { get; set; }

        public string RxInstructions { get; set; }

        public string RxComment { get; set; }

        public decimal RxQuantity { get; set; }

        public string ClientId { get; set; }

        public string PersonId { get; set; }
    }
}
