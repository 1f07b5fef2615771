/*
 * Each member is a distinct power of two, from bit 0 to bit 19, so members combine with | and are
 * tested with & or HasFlag, and any combination fits in the low 20 bits of an int. Because each
 * bit's position is what marks a field, changing a member's shift makes flag words written earlier
 * read as different fields.
 */
using System;

namespace Lanlavik.PV.Common.Third.Company
{
    /// <summary>Flags of a serialized company record: which optional fields of the company follow the flag word.</summary>
    [Flags]
    public enum CompanyStreamContent
    {
        StreamedThirdCode = 1 << 0,
        StreamedThirdComment = 1 << 1,
        StreamedThirdEmail = 1 << 2,
        StreamedThirdFax = 1 << 3,
        StreamedThirdFirstName = 1 << 4,
        StreamedThirdHasAllFarmGroupRights = 1 << 5,
        StreamedThirdImage = 1 << 6,
        StreamedThirdImageId = 1 << 7,
        StreamedJuridicalStatusId = 1 << 8,
        StreamedThirdMobilePhone = 1 << 9,
        StreamedThirdPhoneNumber = 1 << 10,
        StreamedThirdTown = 1 << 11,
        StreamedThirdNationalIdentification = 1 << 12,
        StreamedThirdUrlAddress = 1 << 13,
        StreamedThirdUserId = 1 << 14,
        StreamedThirdAspectId = 1 << 15,
        StreamedThirdKind = 1 << 16,
        StreamedHeaderPageBitmapName = 1 << 17,
        StreamedTitlePageBitmapName = 1 << 18,
        StreamedTitlePageBitmap = 1 << 19
    }
}
