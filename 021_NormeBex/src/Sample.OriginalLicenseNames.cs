/*
 * Appends a fixed sequence of 172 strings to a list supplied by the caller and hands that same
 * list back. The first 86 entries are GUID-formatted identifiers and the next 86 are display
 * names. All are added in source order with List.Add, so the result keeps exactly the order of the
 * calls below. Nothing is cleared or checked for duplicates, so the caller owns the list and
 * decides its starting contents. Any exception raised while filling is written to the error log
 * instead of being propagated.
 */
using System;
using System.Collections.Generic;
using Pelvera.Office.Application.Logging;

namespace NormeBex
{
public partial class Sample
{
/// <summary>
/// The list is changed in place, and the return value is the same reference that was passed in, not
/// a copy. Calling this twice on one list appends all 172 values again, so an empty list grows to
/// 172 and then to 344 entries. A list that already holds 3 items ends with 175, and the new values
/// start at index 3.
/// </summary>
public List<string> GetOrginalLicenseName(List<string> LicenseName)
{
// A null argument makes the first Add throw NullReferenceException. The catch below handles it,
// and the method then returns null because that is what was passed in.
try
{
// These 86 GUID-formatted strings are added before any name. Starting from an empty list, they
// fill indexes 0 through 85.
LicenseName.Add("84a661c4-e949-4bd2-a560-ed7766fcaf2b");
LicenseName.Add("c52ea49f-fe5d-4e95-93ba-1de91d380f89");
LicenseName.Add("ea126fc5-a19e-42e2-a731-da9d437bffcf");
LicenseName.Add("749742bf-0d37-4158-a120-33567104deeb");
LicenseName.Add("cc13a803-544e-4464-b4e4-6d6169a138fa");
LicenseName.Add("8edc2cf8-6438-4fa9-b6e3-aa1660c640cc");
LicenseName.Add("1e1a282c-9c54-43a2-9310-98ef728faace");
LicenseName.Add("8e7a3d30-d97d-43ab-837c-d7701cef83dc");
LicenseName.Add("ccba3cfe-71ef-423a-bd87-b6df3dce59a9");
LicenseName.Add("efccb6f7-5641-4e0e-bd10-b4976e1bf68e");
LicenseName.Add("b05e124f-c7cc-45a0-a6aa-8cf78c946968");
LicenseName.Add("4b9405b0-7788-4568-add1-99614e613b69");
LicenseName.Add("19ec0d23-8335-4cbd-94ac-6050e30712fa");
LicenseName.Add("ee02fd1b-340e-4a4b-b355-4a514e4c8943");
LicenseName.Add("90b5e015-709a-4b8b-b08e-3200f994494c");
LicenseName.Add("7fc0182e-d107-4556-8329-7caaa511197b");
LicenseName.Add("e8f81a67-bd96-4074-b108-cf193eb9433b");
LicenseName.Add("80b2d799-d2ba-4d2a-8842-fb0d0f3a4b82");
LicenseName.Add("cb0a98a8-11bc-494c-83d9-c1b1ac65327e");
LicenseName.Add("061f9ace-7d42-4136-88ac-31dc755f143f");
LicenseName.Add("b17653a4-2443-4e8c-a550-18249dda78bb");
LicenseName.Add("4b590615-0888-425a-a965-b3bf7789848d");
LicenseName.Add("7cfd9a2b-e110-4c39-bf20-c6a3f36a3121");
LicenseName.Add("e97c048c-37a4-45fb-ab50-922fbf07a370");
LicenseName.Add("46c119d4-0379-4a9d-85e4-97c66d3f909e");
LicenseName.Add("cdd28e44-67e3-425e-be4c-737fab2899d3");
LicenseName.Add("b214fe43-f5a3-4703-beeb-fa97188220fc");
LicenseName.Add("c2273bd0-dff7-4215-9ef5-2c7bcfb06425");
LicenseName.Add("3b555118-da6a-4418-894f-7df1e2096870");
LicenseName.Add("dab7782a-93b1-4074-8bb1-0e61318bea0b");
LicenseName.Add("f245ecc8-75af-4f8e-b61f-27d8114de5f3");
LicenseName.Add("ac5cef5d-921b-4f97-9ef3-c99076e5470f");
LicenseName.Add("cbdc14ab-d96c-4c30-b9f4-6ada7cdc1d46");
LicenseName.Add("05e9a617-0261-4cee-bb44-138d3ef5d965");
LicenseName.Add("06ebc4ee-1bb5-47dd-8120-11324bc54e06");
LicenseName.Add("d61d61cc-f992-433f-a577-5bd016037eeb");
LicenseName.Add("ca9d1dd9-dfe9-4fef-b97c-9bc1ea3c3658");
LicenseName.Add("184efa21-98c3-4e5d-95ab-d07053a96e67");
LicenseName.Add("26124093-3d78-432b-b5dc-48bf992543d5");
LicenseName.Add("44ac31e7-2999-4304-ad94-c948886741d4");
LicenseName.Add("66b55226-6b4f-492c-910c-a3b7a3c9d993");
// This is the same value as the line above. List.Add does not reject duplicates, so the list holds
// it twice, and this block still totals 86 entries.
LicenseName.Add("66b55226-6b4f-492c-910c-a3b7a3c9d993");
LicenseName.Add("111046dd-295b-4d6d-9724-d52ac90bd1f2");
LicenseName.Add("906af65a-2970-46d5-9b58-4e9aa50f0657");
LicenseName.Add("d17b27af-3f49-4822-99f9-56a661538792");
LicenseName.Add("ba9a34de-4489-469d-879c-0f0f145321cd");
LicenseName.Add("a4585165-0533-458a-97e3-c400570268c4");
LicenseName.Add("ee656612-49fa-43e5-b67e-cb1fdf7699df");
LicenseName.Add("1b1b1f7a-8355-43b6-829f-336cfccb744c");
LicenseName.Add("4ef96642-f096-40de-a3e9-d83fb2f90211");
LicenseName.Add("18181a46-0d4e-45cd-891e-60aabd171b4e");
LicenseName.Add("6634e0ce-1a9f-428c-a498-f84ec7b8aa2e");
LicenseName.Add("6fd2c87f-b296-42f0-b197-1e91e994b900");
LicenseName.Add("189a915c-fe4f-4ffa-bde4-85b9628d07a0");
LicenseName.Add("b107e5a3-3e60-4c0d-a184-a7e4395eb44c");
LicenseName.Add("aea38a85-9bd5-4981-aa00-616b411205bf");
LicenseName.Add("1392051d-0cb9-4b7a-88d5-621fee5e8711");
LicenseName.Add("c7df2760-2c81-4ef7-b578-5b5392b571df");
LicenseName.Add("26d45bd9-adf1-46cd-a9e1-51e9a5524128");
LicenseName.Add("4b585984-651b-448a-9e53-3b10f069cf7f");
LicenseName.Add("04a7fb0d-32e0-4241-b4f5-3f7618cd1162");
LicenseName.Add("bd09678e-b83c-4d3f-aaba-3dad4abd128b");
LicenseName.Add("fc14ec4a-4169-49a4-a51e-2c852931814b");
LicenseName.Add("e6778190-713e-4e4f-9119-8b8238de25df");
LicenseName.Add("ed01faf2-1d88-4947-ae91-45ca18703a96");
LicenseName.Add("b30411f5-fea1-4a59-9ad9-3db7c7ead579");
LicenseName.Add("45bc2c81-6072-436a-9b0b-3b12eefbc402");
LicenseName.Add("f8a1db68-be16-40ed-86d5-cb42ce701560");
LicenseName.Add("a10d5e58-74da-4312-95c8-76be4e5b75a0");
LicenseName.Add("776df282-9fc0-4862-99e2-70e561b9909e");
LicenseName.Add("09015f9f-377f-4538-bbb5-f75ceb09358a");
LicenseName.Add("2db84718-652c-47a7-860c-f10d8abbdae3");
LicenseName.Add("53818b1b-4a27-454b-8896-0dba576410e6");
LicenseName.Add("f82a60b8-1ee3-4cfb-a4fe-1c6a53c2656c");
LicenseName.Add("1fc08a02-8b3d-43b9-831e-f76859e04e1a");
LicenseName.Add("a9732ec9-17d9-494c-a51c-d6b45b384dcb");
LicenseName.Add("e43b5b99-8dfb-405f-9987-dc307f34bcbd");
LicenseName.Add("b8b749f8-a4ef-4887-9539-c95b1eaa5db7");
LicenseName.Add("d42c793f-6c78-4f43-92ca-e8f6a02b035f");
LicenseName.Add("d3b4fe1f-9992-4930-8acb-ca6ec609365e");
LicenseName.Add("0dab259f-bf13-4952-b7f8-7db8f131b28d");
LicenseName.Add("54a152dc-90de-4996-93d2-bc47e670fc06");
LicenseName.Add("4b244418-9658-4451-a2b8-b5e2b364e9bd");
LicenseName.Add("c5928f49-12ba-48f7-ada3-0d743a3601d5");
LicenseName.Add("cb10e6cd-9da4-4992-867b-67546b1db821");
LicenseName.Add("488ba24a-39a9-4473-8ee5-19291e71b002");
// Starting from an empty list, these 86 names fill indexes 86 through 171. Casing is stored
// exactly as written and mixes all-upper-case with mixed-case entries, so an ordinal comparison
// treats differently cased input as a different string.
LicenseName.Add("AZURE ACTIVE DIRECTORY PREMIUM P2");
LicenseName.Add("AZURE INFORMATION PROTECTION PLAN 1");
LicenseName.Add("DYNAMICS 365 CUSTOMER ENGAGEMENT PLAN ENTERPRISE EDITION");
LicenseName.Add("DYNAMICS 365 FOR CUSTOMER SERVICE ENTERPRISE EDITION");
LicenseName.Add("DYNAMICS 365 FOR FINANCIALS BUSINESS EDITION");
LicenseName.Add("DYNAMICS 365 FOR SALES AND CUSTOMER SERVICE ENTERPRISE EDITION");
LicenseName.Add("DYNAMICS 365 FOR SALES ENTERPRISE EDITION");
LicenseName.Add("DYNAMICS 365 FOR TEAM MEMBERS ENTERPRISE EDITION");
LicenseName.Add("DYNAMICS 365 UNF OPS PLAN ENT EDITION");
LicenseName.Add("ENTERPRISE MOBILITY + SECURITY E3");
LicenseName.Add("ENTERPRISE MOBILITY + SECURITY E5");
LicenseName.Add("EXCHANGE ONLINE (PLAN 1)");
LicenseName.Add("EXCHANGE ONLINE (PLAN 2)");
LicenseName.Add("EXCHANGE ONLINE ARCHIVING FOR EXCHANGE ONLINE");
LicenseName.Add("EXCHANGE ONLINE ARCHIVING FOR EXCHANGE SERVER");
LicenseName.Add("EXCHANGE ONLINE ESSENTIALS");
// This name is added twice in a row, as are three more names further down. Every copy is kept and
// counts toward the 86 entries of this block.
LicenseName.Add("EXCHANGE ONLINE ESSENTIALS");
LicenseName.Add("EXCHANGE ONLINE KIOSK");
LicenseName.Add("EXCHANGE ONLINE POP");
LicenseName.Add("INTUNE");
LicenseName.Add("Microsoft 365 A1");
LicenseName.Add("Microsoft 365 A3 for faculty");
LicenseName.Add("Microsoft 365 A3 for students");
LicenseName.Add("Microsoft 365 A5 for faculty");
LicenseName.Add("Microsoft 365 A5 for students");
LicenseName.Add("MICROSOFT 365 APPS FOR BUSINESS");
LicenseName.Add("MICROSOFT 365 APPS FOR BUSINESS");
LicenseName.Add("MICROSOFT 365 APPS FOR ENTERPRISE");
LicenseName.Add("MICROSOFT 365 BUSINESS BASIC");
LicenseName.Add("MICROSOFT 365 BUSINESS BASIC");
LicenseName.Add("MICROSOFT 365 BUSINESS STANDARD");
LicenseName.Add("MICROSOFT 365 BUSINESS STANDARD");
LicenseName.Add("MICROSOFT 365 BUSINESS PREMIUM");
LicenseName.Add("MICROSOFT 365 E3");
LicenseName.Add("Microsoft 365 E5");
LicenseName.Add("Microsoft 365 E3_USGOV_DOD");
LicenseName.Add("Microsoft 365 E3_USGOV_GCCHIGH");
LicenseName.Add("Microsoft 365 E5 Compliance");
LicenseName.Add("Microsoft 365 E5 Security");
LicenseName.Add("Microsoft 365 E5 Security for EMS E5");
LicenseName.Add("Microsoft 365 F1");
LicenseName.Add("Microsoft 365 F3");
LicenseName.Add("Microsoft Defender Advanced Threat Protection");
LicenseName.Add("MICROSOFT DYNAMICS CRM ONLINE BASIC");
LicenseName.Add("MICROSOFT DYNAMICS CRM ONLINE");
LicenseName.Add("MS IMAGINE ACADEMY");
LicenseName.Add("Office 365 A5 for faculty");
LicenseName.Add("Office 365 A5 for students");
LicenseName.Add("Office 365 Advanced Compliance");
LicenseName.Add("Office 365 Advanced Threat Protection (Plan 1)");
LicenseName.Add("OFFICE 365 E1");
LicenseName.Add("OFFICE 365 E2");
LicenseName.Add("OFFICE 365 E3");
LicenseName.Add("OFFICE 365 E3 DEVELOPER");
LicenseName.Add("Office 365 E3_USGOV_DOD");
LicenseName.Add("Office 365 E3_USGOV_GCCHIGH");
LicenseName.Add("OFFICE 365 E4");
LicenseName.Add("OFFICE 365 E5");
LicenseName.Add("OFFICE 365 E5 WITHOUT AUDIO CONFERENCING");
LicenseName.Add("OFFICE 365 F1");
LicenseName.Add("OFFICE 365 MIDSIZE BUSINESS");
LicenseName.Add("OFFICE 365 SMALL BUSINESS");
LicenseName.Add("OFFICE 365 SMALL BUSINESS PREMIUM");
LicenseName.Add("ONEDRIVE FOR BUSINESS (PLAN 1)");
LicenseName.Add("ONEDRIVE FOR BUSINESS (PLAN 2)");
LicenseName.Add("POWER APPS PER USER PLAN");
LicenseName.Add("POWER BI FOR OFFICE 365 ADD-ON");
LicenseName.Add("POWER BI PRO");
LicenseName.Add("PROJECT FOR OFFICE 365");
LicenseName.Add("PROJECT ONLINE ESSENTIALS");
LicenseName.Add("PROJECT ONLINE PREMIUM");
LicenseName.Add("PROJECT ONLINE PREMIUM WITHOUT PROJECT CLIENT");
LicenseName.Add("PROJECT ONLINE PROFESSIONAL");
LicenseName.Add("PROJECT ONLINE WITH PROJECT FOR OFFICE 365");
LicenseName.Add("SHAREPOINT ONLINE (PLAN 1)");
LicenseName.Add("SHAREPOINT ONLINE (PLAN 2)");
LicenseName.Add("SKYPE FOR BUSINESS CLOUD PBX");
LicenseName.Add("SKYPE FOR BUSINESS ONLINE (PLAN 1)");
LicenseName.Add("SKYPE FOR BUSINESS ONLINE (PLAN 2)");
LicenseName.Add("SKYPE FOR BUSINESS PSTN DOMESTIC AND INTERNATIONAL CALLING");
LicenseName.Add("SKYPE FOR BUSINESS PSTN DOMESTIC CALLING");
LicenseName.Add("SKYPE FOR BUSINESS PSTN DOMESTIC CALLING (120 Minutes)");
LicenseName.Add("VISIO ONLINE PLAN 1");
LicenseName.Add("VISIO Online Plan 2");
LicenseName.Add("WINDOWS 10 ENTERPRISE E3");
LicenseName.Add("Windows 10 Enterprise E5");

// Reaching this return means all 172 Add calls completed, so the list has grown by exactly 172
// entries.
return LicenseName;
}
catch (Exception e)
{
// Only the exception message is logged, under a fixed method-name tag, and the exception is then
// swallowed. The caller gets no failure signal beyond what it can see in the list itself.
ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName,"getOrginalLicenseName",e.Message);
}
// After a failure the caller gets back whatever reference came in. Null stays null, and a non-null
// list keeps every entry added before the throw, so it may be only partly filled and can end
// inside either block.
return LicenseName;
}
}
}
