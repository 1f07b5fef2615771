/*
 * Converts a company into a compact binary record, and reads a run of such records back into a
 * CompanyCollection. Serialize first builds two bit sets, one for the company's own members and
 * one for its postal address, with a bit for each member that is present. It writes both bit sets,
 * then the id, the kind id and each flagged member in a set order. Deserialize reads the bit sets
 * first and then only the members whose bits are set, in that same order, so the two methods must
 * list members identically. Records carry no length or separator, so records laid end to end, as
 * CompanyStream produces by serializing each company in turn, are split only by this flag-driven
 * layout.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.Company;
using Lanlavik.PV.Common.Map.Representation;
using System;
using System.IO;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Third.Company
{
    /// <summary>
    /// Contains all method necessary to serialize and deserialize a Company into a byte array.
    /// </summary>
    /// <T201505.0050/>
    public static class CompanySerializer
    {
        #region Public Methods

        /// <summary>
        /// Serializes the specified company.
        /// </summary>
        /// <param name="company">The company.</param>
        /// <returns>
        /// Array of byte with the serialized data.
        /// </returns>
        public static byte[] Serialize(Common.Third.Company.Company company)
        {
            // The record is built in a fresh in-memory stream that belongs to this call and
            // becomes the returned array at the end.
            MemoryStream companyStream = GetMemoryStream();
            // Strings go through this writer's Write(string), which puts the length in front of
            // each one, so Deserialize can read them back with BinaryReader.ReadString without
            // separators; for example "Acme" takes five bytes, a length byte of 4 followed by four
            // UTF-8 bytes.
            BinaryWriter binaryWriter = new BinaryWriter(companyStream); 

            // Both bit sets start empty. A null member is carried only by its missing bit, never
            // by a marker in the data, so a non-null empty string still sets its bit, is written
            // as a single zero length byte and reads back as an empty string rather than null.
            CompanyStreamContent stateFlags = 0;
            // Postal address members get their own bit set, which is written as a 16-bit value
            // right after the main one and read back with ReadShortFromStream.
            PostalAddressCompanyStreamContent postalStateFlags = 0;

            //Set Flags
            
            //Set flag for content
            if (company.ThirdDescription.Code != null)
            {
                // Each optional member below is tested on ThirdDescription, which must not be
                // null, and adds its bit only when it is set. For example, a company with only
                // Code and Name ends up with StreamedThirdCode, StreamedThirdTown and the two bits
                // that are set unconditionally.
                stateFlags |= CompanyStreamContent.StreamedThirdCode;
            }

            if (company.ThirdDescription.Comment != null)
            {
                stateFlags |= CompanyStreamContent.StreamedThirdComment;
            }

            if (company.ThirdDescription.Email != null)
            {
                stateFlags |= CompanyStreamContent.StreamedThirdEmail;
            }

            if (company.ThirdDescription.Fax != null)
            {
                stateFlags |= CompanyStreamContent.StreamedThirdFax;
            }

            if (company.ThirdDescription.FirstName != null)
            {
                stateFlags |= CompanyStreamContent.StreamedThirdFirstName;
            }

            // Always send this flag because this information is too important
            stateFlags |= CompanyStreamContent.StreamedThirdHasAllFarmGroupRights;

            if (company.ThirdDescription.Image != null)
            {
                stateFlags |= CompanyStreamContent.StreamedThirdImage;
            }

            // ImageId is nullable, so its bit follows HasValue rather than a null test.
            if (company.ThirdDescription.ImageId.HasValue)
            {
                stateFlags |= CompanyStreamContent.StreamedThirdImageId;
            }

            if (company.ThirdDescription.MobilePhone != null)
            {
                stateFlags |= CompanyStreamContent.StreamedThirdMobilePhone;
            }

            if (company.ThirdDescription.Telephone != null)
            {
                stateFlags |= CompanyStreamContent.StreamedThirdPhoneNumber;
            }

            if (company.ThirdDescription.Name != null)
            {
                // Name is flagged with the StreamedThirdTown bit, and both the write step and the
                // read step test that same bit for Name, so a change to it must touch all three
                // places.
                stateFlags |= CompanyStreamContent.StreamedThirdTown;
            }

            if (company.ThirdDescription.NationalIdentification != null)
            {
                stateFlags |= CompanyStreamContent.StreamedThirdNationalIdentification;
            }

            if (company.ThirdDescription.UrlAddress != null)
            {
                stateFlags |= CompanyStreamContent.StreamedThirdUrlAddress;
            }

            // UserId, like ImageId, is flagged only when it has a value.
            if (company.ThirdDescription.UserId.HasValue)
            {
                stateFlags |= CompanyStreamContent.StreamedThirdUserId;
            }

            // The aspect is flagged only when it is present and GuidHelper reports that its Id is
            // neither null nor empty, so the write step can dereference Aspect.Id without a
            // further check.
            if (company.ThirdDescription.Aspect != null && !GuidHelper.IsNullOrEmpty(company.ThirdDescription.Aspect.Id))
            {
                stateFlags |= CompanyStreamContent.StreamedThirdAspectId;
            }

            // ThirdKind is covered by a single bit for a block of eight values that are written
            // together.
            if (company.ThirdDescription.ThirdKind != null)
            {
                stateFlags |= CompanyStreamContent.StreamedThirdKind;
            }

            // JuridicalStatusId is flagged unconditionally, so every record carries it as a
            // four-byte int.
            stateFlags |= CompanyStreamContent.StreamedJuridicalStatusId;

            //Set flag for postal address
            if (company.ThirdDescription.PostalAddress.Address != null)
            {
                // Postal members are tested on ThirdDescription.PostalAddress, which must exist
                // even when the company has no address; an address whose members are all null
                // gives a postal bit set of 0 and no postal bytes.
                postalStateFlags |= PostalAddressCompanyStreamContent.StreamedPostalAdressAddress;
            }

            if (company.ThirdDescription.PostalAddress.AddressComplement != null)
            {
                postalStateFlags |= PostalAddressCompanyStreamContent.StreamedPostalAdressAddressComplement;
            }

            // The bits here are set in a different order from the postal write block below. Only
            // the write order defines the layout, so the order in which bits are set does not
            // matter.
            if (company.ThirdDescription.PostalAddress.CityId != null)
            {
                postalStateFlags |= PostalAddressCompanyStreamContent.StreamedPostalAdressCityId;
            }

            if (company.ThirdDescription.PostalAddress.CityCode != null)
            {
                postalStateFlags |= PostalAddressCompanyStreamContent.StreamedPostalAdressCityCode;
            }

            if (company.ThirdDescription.PostalAddress.City != null)
            {
                postalStateFlags |= PostalAddressCompanyStreamContent.StreamedPostalAdressCity;
            }

            if (company.ThirdDescription.PostalAddress.CountryCodeISO != null)
            {
                postalStateFlags |= PostalAddressCompanyStreamContent.StreamedPostalAdressCountryCodeISO;
            }

            if (company.ThirdDescription.PostalAddress.PostalCode != null)
            {
                postalStateFlags |= PostalAddressCompanyStreamContent.StreamedPostalAdressPostalCode;
            }

            if (company.ThirdDescription.PostalAddress.PostalCodeCityId != null)
            {
                postalStateFlags |= PostalAddressCompanyStreamContent.StreamedPostalAdressPostalCodeCityId;
            }

            if (company.ThirdDescription.PostalAddress.PostOfficeCedex != null)
            {
                postalStateFlags |= PostalAddressCompanyStreamContent.StreamedPostalAdressPostOfficeCedex;
            }

            if (company.ThirdDescription.PostalAddress.PostOfficeCityId != null)
            {
                postalStateFlags |= PostalAddressCompanyStreamContent.StreamedPostalAdressPostOfficeCityId;
            }

            if (company.ThirdDescription.PostalAddress.PostOfficeCityCode != null)
            {
                postalStateFlags |= PostalAddressCompanyStreamContent.StreamedPostalAdressPostOfficeCityCode;
            }

            if (company.ThirdDescription.PostalAddress.PostOfficeCity != null)
            {
                postalStateFlags |= PostalAddressCompanyStreamContent.StreamedPostalAdressPostOfficeCity;
            }

            if (company.ThirdDescription.PostalAddress.PostOfficeNumber != null)
            {
                postalStateFlags |= PostalAddressCompanyStreamContent.StreamedPostalAdressPostOfficeNumber;
            }

            if (company.ThirdDescription.PostalAddress.PostOfficePostalCodeCityId != null)
            {
                postalStateFlags |= PostalAddressCompanyStreamContent.StreamedPostalAdressPostOfficePostalCodeCityId;
            }

            if (company.ThirdDescription.PostalAddress.PostOfficePostalCode != null)
            {
                postalStateFlags |= PostalAddressCompanyStreamContent.StreamedPostalAdressPostOfficePostalCode;
            }

            if (company.ThirdDescription.PostalAddress.Region != null)
            {
                postalStateFlags |= PostalAddressCompanyStreamContent.StreamedPostalAdressRegion;
            }

            if (company.ThirdDescription.PostalAddress.RegionCode != null)
            {
                postalStateFlags |= PostalAddressCompanyStreamContent.StreamedPostalAdressRegionCode;
            }

            // The header bitmap flag depends only on the name; the write step sends a zero length
            // when HeaderPageBitmap is missing.
            if (company.Description.HeaderPageBitmapName != null)
            {
                stateFlags |= CompanyStreamContent.StreamedHeaderPageBitmapName;
            }

            if (company.Description.TitlePageBitmapName != null)
            {
                // The title page name and the title page bitmap are flagged separately, so either
                // one can travel without the other.
                stateFlags |= CompanyStreamContent.StreamedTitlePageBitmapName;
            }

            // The title bitmap is flagged on its stream being non-null, independently of its name.
            if (company.Description.TitlePageBitmap != null)
            {
                stateFlags |= CompanyStreamContent.StreamedTitlePageBitmap;
            }

            // The flags go first, as a four-byte int, because Deserialize must read them before it
            // knows which members follow.
            binaryWriter.Write((int)stateFlags);
            // The postal bit set is cast to a 16-bit value, matching ReadShortFromStream on the
            // read side.
            binaryWriter.Write((short)postalStateFlags);

            #region Serializes valorised member of company


            // company Id
            binaryWriter.Write(((Common.Third.Third)company).Id.ToByteArray());

            // company kind id
            binaryWriter.Write(company.Description.CompanyKindId);

            // company Code
            if (((int)stateFlags & (int)CompanyStreamContent.StreamedThirdCode) == (int)CompanyStreamContent.StreamedThirdCode)
            {
                // From here on, each member is written only when its bit was set above, in exactly
                // the order Deserialize reads them: Code, Comment, Email, Fax, FirstName,
                // HasAllFarmGroupRights, Image, ImageId, JuridicalStatusId, MobilePhone,
                // Telephone, Name, NationalIdentification, UrlAddress, UserId, aspect id,
                // ThirdKind, then the postal members, then the bitmaps. Inserting or moving one of
                // them here without the matching change in Deserialize shifts every later field.
                binaryWriter.Write(((Common.Third.Third)company).ThirdDescription.Code);
            }

            // company Comment
            if (((int)stateFlags & (int)CompanyStreamContent.StreamedThirdComment) == (int)CompanyStreamContent.StreamedThirdComment)
            {
                // Comment and the other string members are written with a length prefix and no
                // terminator.
                binaryWriter.Write(((Common.Third.Third)company).ThirdDescription.Comment);

            }

            // company Email
            if (((int)stateFlags & (int)CompanyStreamContent.StreamedThirdEmail) == (int)CompanyStreamContent.StreamedThirdEmail)
            {
                binaryWriter.Write(((Common.Third.Third)company).ThirdDescription.Email);

            }

            // company Fax
            if (((int)stateFlags & (int)CompanyStreamContent.StreamedThirdFax) == (int)CompanyStreamContent.StreamedThirdFax)
            {
                binaryWriter.Write(((Common.Third.Third)company).ThirdDescription.Fax);
            }

            // company FirstName
            if (((int)stateFlags & (int)CompanyStreamContent.StreamedThirdFirstName) == (int)CompanyStreamContent.StreamedThirdFirstName)
            {
                binaryWriter.Write(((Common.Third.Third)company).ThirdDescription.FirstName);
            }

            // company HasAllFarmGroupRights
            if (((int)stateFlags & (int)CompanyStreamContent.StreamedThirdHasAllFarmGroupRights) == (int)CompanyStreamContent.StreamedThirdHasAllFarmGroupRights)
            {
                // This value is present in every record because its bit is set unconditionally
                // above; Deserialize reads it back with ReadShortFromStream.
                binaryWriter.Write(((Common.Third.Third)company).ThirdDescription.HasAllFarmGroupRights);
            }

            // company Image
            if (((int)stateFlags & (int)CompanyStreamContent.StreamedThirdImage) == (int)CompanyStreamContent.StreamedThirdImage)
            {
                binaryWriter.Write(((Common.Third.Third)company).ThirdDescription.Image);
            }

            // company ImageId
            if (((int)stateFlags & (int)CompanyStreamContent.StreamedThirdImageId) == (int)CompanyStreamContent.StreamedThirdImageId)
            {
                // A Guid is written as the 16 bytes from ToByteArray with no length prefix, and
                // Deserialize reads it back with ReadGuidFromStream.
                binaryWriter.Write(((Common.Third.Third)company).ThirdDescription.ImageId.HasValue ? ((Common.Third.Third)company).ThirdDescription.ImageId.Value.ToByteArray() : new byte[16]);
            }

            // company JuridicalStatusId
            if (((int)stateFlags & (int)CompanyStreamContent.StreamedJuridicalStatusId) == (int)CompanyStreamContent.StreamedJuridicalStatusId)
            {
                // The enum is cast to int, which gives four bytes that Deserialize reads with
                // ReadInt32 and casts back to JuridicalStatusKinds.
                binaryWriter.Write((int)((Common.Third.Third)company).ThirdDescription.JuridicalStatusId);
            }

            // company MobilePhoneNumber
            if (((int)stateFlags & (int)CompanyStreamContent.StreamedThirdMobilePhone) == (int)CompanyStreamContent.StreamedThirdMobilePhone)
            {
                binaryWriter.Write(((Common.Third.Third)company).ThirdDescription.MobilePhone);
            }

            // company PhoneNumber
            if (((int)stateFlags & (int)CompanyStreamContent.StreamedThirdPhoneNumber) == (int)CompanyStreamContent.StreamedThirdPhoneNumber)
            {
                binaryWriter.Write(((Common.Third.Third)company).ThirdDescription.Telephone);
            }

            // company Name
            if (((int)stateFlags & (int)CompanyStreamContent.StreamedThirdTown) == (int)CompanyStreamContent.StreamedThirdTown)
            {
                // Name is written under the StreamedThirdTown bit, matching both the flag step and
                // the read step.
                binaryWriter.Write(((Common.Third.Third)company).ThirdDescription.Name);
            }

            // company NationalIdentification
            if (((int)stateFlags & (int)CompanyStreamContent.StreamedThirdNationalIdentification) == (int)CompanyStreamContent.StreamedThirdNationalIdentification)
            {
                binaryWriter.Write(((Common.Third.Third)company).ThirdDescription.NationalIdentification);
            }

            // company UrlAddress
            if (((int)stateFlags & (int)CompanyStreamContent.StreamedThirdUrlAddress) == (int)CompanyStreamContent.StreamedThirdUrlAddress)
            {
                binaryWriter.Write(((Common.Third.Third)company).ThirdDescription.UrlAddress);
            }

            // company UserId
            if (((int)stateFlags & (int)CompanyStreamContent.StreamedThirdUserId) == (int)CompanyStreamContent.StreamedThirdUserId)
            {
                // UserId uses the same 16-byte Guid layout as ImageId.
                binaryWriter.Write(((Common.Third.Third)company).ThirdDescription.UserId.HasValue ? ((Common.Third.Third)company).ThirdDescription.UserId.Value.ToByteArray() : new byte[16]);
            }

            if (((int)stateFlags & (int)CompanyStreamContent.StreamedThirdAspectId) == (int)CompanyStreamContent.StreamedThirdAspectId)
            {
                // Only the aspect's Id travels in the record; Deserialize rebuilds an Aspect that
                // holds just that Id.
                binaryWriter.Write(((Common.Third.Third)company).ThirdDescription.Aspect.Id.ToByteArray());
            }

            //Get ThirdKind
            if (((int)stateFlags & (int)CompanyStreamContent.StreamedThirdKind) == (int)CompanyStreamContent.StreamedThirdKind)
            {
                // IsClient
                binaryWriter.Write(((Common.Third.Third)company).ThirdDescription.ThirdKind.IsClient);

                // IsEquipmentSupplier
                binaryWriter.Write(((Common.Third.Third)company).ThirdDescription.ThirdKind.IsEquipmentSupplier);

                // IsLaboratory
                binaryWriter.Write(((Common.Third.Third)company).ThirdDescription.ThirdKind.IsLaboratory);

                // IsOwner
                binaryWriter.Write(((Common.Third.Third)company).ThirdDescription.ThirdKind.IsOwner);

                // IsServiceProvider
                binaryWriter.Write(((Common.Third.Third)company).ThirdDescription.ThirdKind.IsServiceProvider);

                // IsSupplier
                binaryWriter.Write(((Common.Third.Third)company).ThirdDescription.ThirdKind.IsSupplier);

                // IsWorkProvider
                binaryWriter.Write(((Common.Third.Third)company).ThirdDescription.ThirdKind.IsWorkProvider);

                // IsEffluentProducerReceiver
                binaryWriter.Write(((Common.Third.Third)company).ThirdDescription.ThirdKind.IsEffluentProducerReceiver);
            }

            // Postal Address
            if (((int)postalStateFlags & (int)PostalAddressCompanyStreamContent.StreamedPostalAdressAddress) == (int)PostalAddressCompanyStreamContent.StreamedPostalAdressAddress)
            {
                // Postal members follow the main members in this order: Address,
                // AddressComplement, City, CityCode, CityId, CountryCodeISO, PostalCode,
                // PostalCodeCityId, PostOfficeCedex, PostOfficeCity, PostOfficeCityId,
                // PostOfficeCityCode, PostOfficeNumber, PostOfficePostalCode,
                // PostOfficePostalCodeCityId, Region, RegionCode. Deserialize reads them in the
                // same order.
                binaryWriter.Write(((Common.Third.Third)company).ThirdDescription.PostalAddress.Address);
            }

            if (((int)postalStateFlags & (int)PostalAddressCompanyStreamContent.StreamedPostalAdressAddressComplement) == (int)PostalAddressCompanyStreamContent.StreamedPostalAdressAddressComplement)
            {
                binaryWriter.Write(((Common.Third.Third)company).ThirdDescription.PostalAddress.AddressComplement);
            }

            if (((int)postalStateFlags & (int)PostalAddressCompanyStreamContent.StreamedPostalAdressCity) == (int)PostalAddressCompanyStreamContent.StreamedPostalAdressCity)
            {
                binaryWriter.Write(((Common.Third.Third)company).ThirdDescription.PostalAddress.City);
            }

            if (((int)postalStateFlags & (int)PostalAddressCompanyStreamContent.StreamedPostalAdressCityCode) == (int)PostalAddressCompanyStreamContent.StreamedPostalAdressCityCode)
            {
                binaryWriter.Write(((Common.Third.Third)company).ThirdDescription.PostalAddress.CityCode);
            }

            if (((int)postalStateFlags & (int)PostalAddressCompanyStreamContent.StreamedPostalAdressCityId) == (int)PostalAddressCompanyStreamContent.StreamedPostalAdressCityId)
            {
                binaryWriter.Write(((Common.Third.Third)company).ThirdDescription.PostalAddress.CityId);
            }

            if (((int)postalStateFlags & (int)PostalAddressCompanyStreamContent.StreamedPostalAdressCountryCodeISO) == (int)PostalAddressCompanyStreamContent.StreamedPostalAdressCountryCodeISO)
            {
                binaryWriter.Write(((Common.Third.Third)company).ThirdDescription.PostalAddress.CountryCodeISO);
            }

            if (((int)postalStateFlags & (int)PostalAddressCompanyStreamContent.StreamedPostalAdressPostalCode) == (int)PostalAddressCompanyStreamContent.StreamedPostalAdressPostalCode)
            {
                binaryWriter.Write(((Common.Third.Third)company).ThirdDescription.PostalAddress.PostalCode);
            }

            if (((int)postalStateFlags & (int)PostalAddressCompanyStreamContent.StreamedPostalAdressPostalCodeCityId) == (int)PostalAddressCompanyStreamContent.StreamedPostalAdressPostalCodeCityId)
            {
                binaryWriter.Write(((Common.Third.Third)company).ThirdDescription.PostalAddress.PostalCodeCityId);
            }

            if (((int)postalStateFlags & (int)PostalAddressCompanyStreamContent.StreamedPostalAdressPostOfficeCedex) == (int)PostalAddressCompanyStreamContent.StreamedPostalAdressPostOfficeCedex)
            {
                binaryWriter.Write(((Common.Third.Third)company).ThirdDescription.PostalAddress.PostOfficeCedex);
            }

            if (((int)postalStateFlags & (int)PostalAddressCompanyStreamContent.StreamedPostalAdressPostOfficeCity) == (int)PostalAddressCompanyStreamContent.StreamedPostalAdressPostOfficeCity)
            {
                binaryWriter.Write(((Common.Third.Third)company).ThirdDescription.PostalAddress.PostOfficeCity);
            }

            if (((int)postalStateFlags & (int)PostalAddressCompanyStreamContent.StreamedPostalAdressPostOfficeCityId) == (int)PostalAddressCompanyStreamContent.StreamedPostalAdressPostOfficeCityId)
            {
                binaryWriter.Write(((Common.Third.Third)company).ThirdDescription.PostalAddress.PostOfficeCityId);
            }

            if (((int)postalStateFlags & (int)PostalAddressCompanyStreamContent.StreamedPostalAdressPostOfficeCityCode) == (int)PostalAddressCompanyStreamContent.StreamedPostalAdressPostOfficeCityCode)
            {
                binaryWriter.Write(((Common.Third.Third)company).ThirdDescription.PostalAddress.PostOfficeCityCode);
            }

            if (((int)postalStateFlags & (int)PostalAddressCompanyStreamContent.StreamedPostalAdressPostOfficeNumber) == (int)PostalAddressCompanyStreamContent.StreamedPostalAdressPostOfficeNumber)
            {
                binaryWriter.Write(((Common.Third.Third)company).ThirdDescription.PostalAddress.PostOfficeNumber);
            }

            if (((int)postalStateFlags & (int)PostalAddressCompanyStreamContent.StreamedPostalAdressPostOfficePostalCode) == (int)PostalAddressCompanyStreamContent.StreamedPostalAdressPostOfficePostalCode)
            {
                binaryWriter.Write(((Common.Third.Third)company).ThirdDescription.PostalAddress.PostOfficePostalCode);
            }

            if (((int)postalStateFlags & (int)PostalAddressCompanyStreamContent.StreamedPostalAdressPostOfficePostalCodeCityId) == (int)PostalAddressCompanyStreamContent.StreamedPostalAdressPostOfficePostalCodeCityId)
            {
                binaryWriter.Write(((Common.Third.Third)company).ThirdDescription.PostalAddress.PostOfficePostalCodeCityId);
            }

            if (((int)postalStateFlags & (int)PostalAddressCompanyStreamContent.StreamedPostalAdressRegion) == (int)PostalAddressCompanyStreamContent.StreamedPostalAdressRegion)
            {
                binaryWriter.Write(((Common.Third.Third)company).ThirdDescription.PostalAddress.Region);
            }

            if (((int)postalStateFlags & (int)PostalAddressCompanyStreamContent.StreamedPostalAdressRegionCode) == (int)PostalAddressCompanyStreamContent.StreamedPostalAdressRegionCode)
            {
                binaryWriter.Write(((Common.Third.Third)company).ThirdDescription.PostalAddress.RegionCode);
            }

            // The layout of this block is the name string, a four-byte length, then that many
            // bitmap bytes; for example, a 1200-byte bitmap positioned at 0 adds the name, the int
            // 1200 and 1200 bytes.
            if (((int)stateFlags & (int)CompanyStreamContent.StreamedHeaderPageBitmapName) == (int)CompanyStreamContent.StreamedHeaderPageBitmapName)
            {
                // The bitmap is copied from its current position, so a stream already read to its
                // end, or a missing bitmap, yields zero bytes and a length of 0.
                MemoryStream headerPageBitmapStream = GetMemoryStream();
                if (company.Description.HeaderPageBitmap != null)
                {
                    company.Description.HeaderPageBitmap.CopyTo(headerPageBitmapStream);
                }
                // ToArray returns everything that was copied, whatever the position of the copy
                // stream.
                var headerPageBitmapContent = headerPageBitmapStream.ToArray();

                binaryWriter.Write(company.Description.HeaderPageBitmapName);
                // The length goes in front of the bytes so the reader knows how many to take
                // without scanning for an end.
                binaryWriter.Write(headerPageBitmapContent.Length);
                binaryWriter.Write(headerPageBitmapContent);
            }

            // The title page name has no length or bitmap attached to it; its bitmap is a separate
            // block below.
            if (((int)stateFlags & (int)CompanyStreamContent.StreamedTitlePageBitmapName) == (int)CompanyStreamContent.StreamedTitlePageBitmapName)
            {
                binaryWriter.Write(company.Description.TitlePageBitmapName);
            }

            if (((int)stateFlags & (int)CompanyStreamContent.StreamedTitlePageBitmap) == (int)CompanyStreamContent.StreamedTitlePageBitmap)
            {
                // Unlike the header bitmap, this block has no name and is reached only when the
                // stream is non-null. CopyTo reads from the source's current position, so a source
                // already at its end writes a length of 0 and no bytes.
                MemoryStream titlePageBitmapStream = GetMemoryStream();
                company.Description.TitlePageBitmap.CopyTo(titlePageBitmapStream);
                var titlePageBitmapContent = titlePageBitmapStream.ToArray();

                binaryWriter.Write(titlePageBitmapContent.Length);
                binaryWriter.Write(titlePageBitmapContent);
            }

            #endregion

            // ToArray copies the whole record whatever the writer's position, so each call returns
            // one independent record with no trailing marker.
            return companyStream.ToArray();
        }

        /// <summary>
        /// Deserializes the client portal complete company.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns></returns>
        public static CompanyCollection Deserialize(Stream input)
        {
            // Each record read from the input becomes one entry, in stream order; an input with no
            // bytes gives an empty collection.
            CompanyCollection companies = new CompanyCollection();
            Common.Third.Company.Company currentCompany;
            // Holds the byte count reported by the latest helper read; only the count from the
            // flag read decides anything.
            int bytesRead = 0;

            // This reader and the SerializerHelper calls both read from input, so they share its
            // position and must be called in exact layout order.
            BinaryReader inputReader = new BinaryReader(input);

            // Each iteration reads one record, and the break below is the only way out.
            do
            {
                // A fresh company for each record keeps members missing from that record at the
                // defaults of a new Company instead of the previous record's values. The code
                // writes into its Description, ThirdDescription and PostalAddress directly, so a
                // new Company must already hold them.
                currentCompany = new Common.Third.Company.Company();

                // Reads the four-byte flag int that Serialize writes first; it decides which
                // members follow.
                CompanyStreamContent stateFlags = (CompanyStreamContent)SerializerHelper.ReadIntFromStream(input, out bytesRead);

                // Zero bytes read at a record boundary means the input is exhausted, which is the
                // normal end of the loop.
                if (bytesRead == 0)
                {
                    break;
                }
                // The 16-bit postal bit set follows directly, and after it come the id and the
                // kind id, which every record carries.
                PostalAddressCompanyStreamContent postalFlags = (PostalAddressCompanyStreamContent)SerializerHelper.ReadShortFromStream(input, out bytesRead);

                // Company Id
                ((Common.Third.Third)currentCompany).Id = SerializerHelper.ReadGuidFromStream(input, out bytesRead);

                // Company Kind Id
                currentCompany.Description.CompanyKindId = SerializerHelper.ReadIntFromStream(input, out bytesRead);

                // Code
                if ((stateFlags & CompanyStreamContent.StreamedThirdCode) == CompanyStreamContent.StreamedThirdCode)
                {
                    ((Common.Third.Third)currentCompany).ThirdDescription.Code = inputReader.ReadString();
                }

                // Comment
                if ((stateFlags & CompanyStreamContent.StreamedThirdComment) == CompanyStreamContent.StreamedThirdComment)
                {
                    ((Common.Third.Third)currentCompany).ThirdDescription.Comment = inputReader.ReadString();
                }

                // Email
                if ((stateFlags & CompanyStreamContent.StreamedThirdEmail) == CompanyStreamContent.StreamedThirdEmail)
                {
                    ((Common.Third.Third)currentCompany).ThirdDescription.Email = inputReader.ReadString();
                }

                // Fax
                if ((stateFlags & CompanyStreamContent.StreamedThirdFax) == CompanyStreamContent.StreamedThirdFax)
                {
                    ((Common.Third.Third)currentCompany).ThirdDescription.Fax = inputReader.ReadString();
                }

                // FirstName
                if ((stateFlags & CompanyStreamContent.StreamedThirdFirstName) == CompanyStreamContent.StreamedThirdFirstName)
                {
                    ((Common.Third.Third)currentCompany).ThirdDescription.FirstName = inputReader.ReadString();
                }

                // HasAllFarmGroupRights
                if ((stateFlags & CompanyStreamContent.StreamedThirdHasAllFarmGroupRights) == CompanyStreamContent.StreamedThirdHasAllFarmGroupRights)
                {
                    ((Common.Third.Third)currentCompany).ThirdDescription.HasAllFarmGroupRights = SerializerHelper.ReadShortFromStream(input, out bytesRead);
                }

                // Image
                if ((stateFlags & CompanyStreamContent.StreamedThirdImage) == CompanyStreamContent.StreamedThirdImage)
                {
                    ((Common.Third.Third)currentCompany).ThirdDescription.Image = inputReader.ReadString();
                }

                // ImageId is read as a Guid because Serialize wrote its 16 raw bytes.
                if ((stateFlags & CompanyStreamContent.StreamedThirdImageId) == CompanyStreamContent.StreamedThirdImageId)
                {
                    ((Common.Third.Third)currentCompany).ThirdDescription.ImageId = SerializerHelper.ReadGuidFromStream(input, out bytesRead);
                }

                // This value is read directly through the BinaryReader as a four-byte int and cast
                // back to the enum; Serialize always sets this bit.
                if ((stateFlags & CompanyStreamContent.StreamedJuridicalStatusId) == CompanyStreamContent.StreamedJuridicalStatusId)
                {
                    ((Common.Third.Third)currentCompany).ThirdDescription.JuridicalStatusId = (JuridicalStatusKinds)inputReader.ReadInt32();
                }

                // MobilePhone
                if ((stateFlags & CompanyStreamContent.StreamedThirdMobilePhone) == CompanyStreamContent.StreamedThirdMobilePhone)
                {
                    ((Common.Third.Third)currentCompany).ThirdDescription.MobilePhone = inputReader.ReadString();
                }

                // PhoneNumber
                if ((stateFlags & CompanyStreamContent.StreamedThirdPhoneNumber) == CompanyStreamContent.StreamedThirdPhoneNumber)
                {
                    ((Common.Third.Third)currentCompany).ThirdDescription.Telephone = inputReader.ReadString();
                }

                // Name
                if ((stateFlags & CompanyStreamContent.StreamedThirdTown) == CompanyStreamContent.StreamedThirdTown)
                {
                    ((Common.Third.Third)currentCompany).ThirdDescription.Name = inputReader.ReadString();
                }

                // NationalIdentification
                if ((stateFlags & CompanyStreamContent.StreamedThirdNationalIdentification) == CompanyStreamContent.StreamedThirdNationalIdentification)
                {
                    ((Common.Third.Third)currentCompany).ThirdDescription.NationalIdentification = inputReader.ReadString();
                }

                // UrlAddress
                if ((stateFlags & CompanyStreamContent.StreamedThirdUrlAddress) == CompanyStreamContent.StreamedThirdUrlAddress)
                {
                    ((Common.Third.Third)currentCompany).ThirdDescription.UrlAddress = inputReader.ReadString();
                }
                // UserId
                if ((stateFlags & CompanyStreamContent.StreamedThirdUserId) == CompanyStreamContent.StreamedThirdUserId)
                {
                    ((Common.Third.Third)currentCompany).ThirdDescription.UserId = SerializerHelper.ReadGuidFromStream(input, out bytesRead);
                }
                
                // The aspect is created here only when its bit is set, and it holds just the Id,
                // because no other aspect member travels in the record.
                if ((stateFlags & CompanyStreamContent.StreamedThirdAspectId) == CompanyStreamContent.StreamedThirdAspectId)
                {
                    ((Common.Third.Third)currentCompany).ThirdDescription.Aspect = new Aspect();
                    ((Common.Third.Third)currentCompany).ThirdDescription.Aspect.Id = SerializerHelper.ReadGuidFromStream(input, out bytesRead);
                }

                // ThirdKind is rebuilt from its eight values in the order Serialize wrote them;
                // without this bit, ThirdKind keeps whatever a new Company gives it.
                if ((stateFlags & CompanyStreamContent.StreamedThirdKind) == CompanyStreamContent.StreamedThirdKind)
                {
                    ((Common.Third.Third)currentCompany).ThirdDescription.ThirdKind = new ThirdKind();
                    
                    // IsClient
                    ((Common.Third.Third)currentCompany).ThirdDescription.ThirdKind.IsClient = SerializerHelper.ReadBoolFromStream(input, out bytesRead);

                    // IsEquipmentSupplier
                    ((Common.Third.Third)currentCompany).ThirdDescription.ThirdKind.IsEquipmentSupplier = SerializerHelper.ReadBoolFromStream(input, out bytesRead);

                    // IsLaboratory
                    ((Common.Third.Third)currentCompany).ThirdDescription.ThirdKind.IsLaboratory = SerializerHelper.ReadBoolFromStream(input, out bytesRead);

                    // IsOwner
                    ((Common.Third.Third)currentCompany).ThirdDescription.ThirdKind.IsOwner = SerializerHelper.ReadBoolFromStream(input, out bytesRead);

                    // IsServiceProvider
                    ((Common.Third.Third)currentCompany).ThirdDescription.ThirdKind.IsServiceProvider = SerializerHelper.ReadBoolFromStream(input, out bytesRead);

                    // IsSupplier
                    ((Common.Third.Third)currentCompany).ThirdDescription.ThirdKind.IsSupplier = SerializerHelper.ReadBoolFromStream(input, out bytesRead);

                    // IsWorkProvider
                    ((Common.Third.Third)currentCompany).ThirdDescription.ThirdKind.IsWorkProvider = SerializerHelper.ReadBoolFromStream(input, out bytesRead);

                    // IsEffluentProducerReceiver
                    ((Common.Third.Third)currentCompany).ThirdDescription.ThirdKind.IsEffluentProducerReceiver = SerializerHelper.ReadBoolFromStream(input, out bytesRead);
                }

                // Postal members are read in the same order as Serialize's postal write block,
                // which differs from the order in which their bits are set.
                if ((postalFlags & PostalAddressCompanyStreamContent.StreamedPostalAdressAddress) == PostalAddressCompanyStreamContent.StreamedPostalAdressAddress)
                {
                    ((Common.Third.Third)currentCompany).ThirdDescription.PostalAddress.Address = inputReader.ReadString();
                }


                if ((postalFlags & PostalAddressCompanyStreamContent.StreamedPostalAdressAddressComplement) == PostalAddressCompanyStreamContent.StreamedPostalAdressAddressComplement)
                {
                    ((Common.Third.Third)currentCompany).ThirdDescription.PostalAddress.AddressComplement = inputReader.ReadString();
                }

                if ((postalFlags & PostalAddressCompanyStreamContent.StreamedPostalAdressCity) == PostalAddressCompanyStreamContent.StreamedPostalAdressCity)
                {
                    ((Common.Third.Third)currentCompany).ThirdDescription.PostalAddress.City = inputReader.ReadString();
                }

                if ((postalFlags & PostalAddressCompanyStreamContent.StreamedPostalAdressCityCode) == PostalAddressCompanyStreamContent.StreamedPostalAdressCityCode)
                {
                    ((Common.Third.Third)currentCompany).ThirdDescription.PostalAddress.CityCode = inputReader.ReadString();
                }

                // CityId is read after City and CityCode, matching the write order.
                if ((postalFlags & PostalAddressCompanyStreamContent.StreamedPostalAdressCityId) == PostalAddressCompanyStreamContent.StreamedPostalAdressCityId)
                {
                    ((Common.Third.Third)currentCompany).ThirdDescription.PostalAddress.CityId = inputReader.ReadString();
                }

                if ((postalFlags & PostalAddressCompanyStreamContent.StreamedPostalAdressCountryCodeISO) == PostalAddressCompanyStreamContent.StreamedPostalAdressCountryCodeISO)
                {
                    ((Common.Third.Third)currentCompany).ThirdDescription.PostalAddress.CountryCodeISO = inputReader.ReadString();
                }

                if ((postalFlags & PostalAddressCompanyStreamContent.StreamedPostalAdressPostalCode) == PostalAddressCompanyStreamContent.StreamedPostalAdressPostalCode)
                {
                    ((Common.Third.Third)currentCompany).ThirdDescription.PostalAddress.PostalCode = inputReader.ReadString();
                }

                if ((postalFlags & PostalAddressCompanyStreamContent.StreamedPostalAdressPostalCodeCityId) == PostalAddressCompanyStreamContent.StreamedPostalAdressPostalCodeCityId)
                {
                    ((Common.Third.Third)currentCompany).ThirdDescription.PostalAddress.PostalCodeCityId = inputReader.ReadString();
                }

                if ((postalFlags & PostalAddressCompanyStreamContent.StreamedPostalAdressPostOfficeCedex) == PostalAddressCompanyStreamContent.StreamedPostalAdressPostOfficeCedex)
                {
                    ((Common.Third.Third)currentCompany).ThirdDescription.PostalAddress.PostOfficeCedex = inputReader.ReadString();
                }

                if ((postalFlags & PostalAddressCompanyStreamContent.StreamedPostalAdressPostOfficeCity) == PostalAddressCompanyStreamContent.StreamedPostalAdressPostOfficeCity)
                {
                    ((Common.Third.Third)currentCompany).ThirdDescription.PostalAddress.PostOfficeCity = inputReader.ReadString();
                }

                if ((postalFlags & PostalAddressCompanyStreamContent.StreamedPostalAdressPostOfficeCityId) == PostalAddressCompanyStreamContent.StreamedPostalAdressPostOfficeCityId)
                {
                    ((Common.Third.Third)currentCompany).ThirdDescription.PostalAddress.PostOfficeCityId = inputReader.ReadString();
                }

                if ((postalFlags & PostalAddressCompanyStreamContent.StreamedPostalAdressPostOfficeCityCode) == PostalAddressCompanyStreamContent.StreamedPostalAdressPostOfficeCityCode)
                {
                    ((Common.Third.Third)currentCompany).ThirdDescription.PostalAddress.PostOfficeCityCode = inputReader.ReadString();
                }

                if ((postalFlags & PostalAddressCompanyStreamContent.StreamedPostalAdressPostOfficeNumber) == PostalAddressCompanyStreamContent.StreamedPostalAdressPostOfficeNumber)
                {
                    ((Common.Third.Third)currentCompany).ThirdDescription.PostalAddress.PostOfficeNumber = inputReader.ReadString();
                }

                if ((postalFlags & PostalAddressCompanyStreamContent.StreamedPostalAdressPostOfficePostalCode) == PostalAddressCompanyStreamContent.StreamedPostalAdressPostOfficePostalCode)
                {
                    ((Common.Third.Third)currentCompany).ThirdDescription.PostalAddress.PostOfficePostalCode = inputReader.ReadString();
                }

                if ((postalFlags & PostalAddressCompanyStreamContent.StreamedPostalAdressPostOfficePostalCodeCityId) == PostalAddressCompanyStreamContent.StreamedPostalAdressPostOfficePostalCodeCityId)
                {
                    ((Common.Third.Third)currentCompany).ThirdDescription.PostalAddress.PostOfficePostalCodeCityId = inputReader.ReadString();
                }

                if ((postalFlags & PostalAddressCompanyStreamContent.StreamedPostalAdressRegion) == PostalAddressCompanyStreamContent.StreamedPostalAdressRegion)
                {
                    ((Common.Third.Third)currentCompany).ThirdDescription.PostalAddress.Region = inputReader.ReadString();
                }

                if ((postalFlags & PostalAddressCompanyStreamContent.StreamedPostalAdressRegionCode) == PostalAddressCompanyStreamContent.StreamedPostalAdressRegionCode)
                {
                    ((Common.Third.Third)currentCompany).ThirdDescription.PostalAddress.RegionCode = inputReader.ReadString();
                }

                // The header bitmap block is the name, a four-byte length and then that many
                // bytes, matching Serialize's layout.
                if ((stateFlags & CompanyStreamContent.StreamedHeaderPageBitmapName) == CompanyStreamContent.StreamedHeaderPageBitmapName)
                {
                    currentCompany.Description.HeaderPageBitmapName = inputReader.ReadString();

                    // This count is the one Serialize wrote in front of the bitmap bytes.
                    int contentBytes = SerializerHelper.ReadIntFromStream(input, out bytesRead);
                    var contentsBytes = SerializerHelper.Read(input, contentBytes, out bytesRead);
                    // The bytes are wrapped in a new MemoryStream positioned at 0, so the caller
                    // can read the bitmap from its start.
                    currentCompany.Description.HeaderPageBitmap = new MemoryStream(contentsBytes);
                }

                if ((stateFlags & CompanyStreamContent.StreamedTitlePageBitmapName) == CompanyStreamContent.StreamedTitlePageBitmapName)
                {
                    // Only the name is read here, because the title bitmap has its own bit and
                    // block.
                    currentCompany.Description.TitlePageBitmapName = inputReader.ReadString();
                }

                if ((stateFlags & CompanyStreamContent.StreamedTitlePageBitmap) == CompanyStreamContent.StreamedTitlePageBitmap)
                {
                    // The title bitmap is read as a length followed by its bytes, the way
                    // Serialize's title bitmap block writes them.
                    int contentBytes = SerializerHelper.ReadIntFromStream(input, out bytesRead);

                    var contentsBytes = SerializerHelper.Read(input, contentBytes, out bytesRead);
                    currentCompany.Description.TitlePageBitmap = new MemoryStream(contentsBytes);
                }

                // A company is added only after every flagged field has been read; the loop then
                // continues until no flag word can be read.
                companies.Add(currentCompany);

            } while (true);

            // The input is not closed here, because the BinaryReader is never disposed, and it is
            // left after the last complete flag read.
            return companies;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Returns a new, empty MemoryStream that belongs to the caller.
        /// </summary>
        private static MemoryStream GetMemoryStream()
        {
            MemoryStream memoryStream = null;
            MemoryStream memoryStreamTemp = null;
            try
            {
                memoryStreamTemp = new MemoryStream();
                // Ownership passes to memoryStream and the temporary reference is cleared next, so
                // the finally block disposes the stream only if something failed between creating
                // it and handing it over.
                memoryStream = memoryStreamTemp;
                memoryStreamTemp = null;
            }
            finally
            {
                // On the normal path the temporary reference is already null here, so nothing is
                // disposed and the returned stream stays open.
                if (memoryStreamTemp != null)
                {
                    memoryStreamTemp.Dispose();
                }
            }
            return memoryStream;
        }

        #endregion Private Methods
    }
}
