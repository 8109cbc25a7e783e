/*
 * Confirmation channels with fixed numeric values. Values 8 to 16 are named Unused1 to Unused9,
 * which keeps MultiMedia at 17.
 */
namespace PrideNix.DesktopApp.Core.Models
{
    public enum ConfirmationMediaEnum
    {
        Email = 0,
        TextMessage = 1,
        Website = 2,
        PhoneCall = 3,
        CellPhoneCall = 4,
        Other = 5,
        PracticeTemplate = 6,
        Postcard = 7,
        Unused1 = 8,
        Unused2 = 9,
        Unused3 = 10,
        Unused4 = 11,
        Unused5 = 12,
        Unused6 = 13,
        Unused7 = 14,
        Unused8 = 15,
        Unused9 = 16,
        MultiMedia = 17
    }
}
