/*
 * Supplies the predicate objects that TaskRunner's rule filtering and license assignment hand to
 * LINQ. Most nested classes carry a query's inputs in public fields, which the caller sets first,
 * and expose instance methods passed as delegates to Where, Any or All. Text comparisons mostly
 * run both sides through ToString and ToLower so letter case is ignored. The license-split SKU
 * checks and the GUID, plan and principal comparisons use plain equality instead. Date predicates
 * use inclusive bounds, and LicenseAssignmentContext reaches the form through AssignmentProgress
 * and UserBatchContext to update status labels during a bulk license run.
 */
using MailSuite.Support;
using ManagerbyRules;
using Microsoft.Azure.ActiveDirectory.GraphClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace LicTaskRunner {
public partial class TaskRunner : Form
{
	private sealed partial class CustomAttributeFilter
	{
		/// <summary>
		/// Compares one numbered custom attribute of a row with searchAtt.value after lowercasing
		/// both. Each NotEqual method is the exact negation of its Equal partner, so for any row
		/// exactly one of the pair passes. ToString on a null attribute or null search value throws
		/// NullReferenceException rather than returning false.
		/// </summary>
		internal bool CustomAttr11NotEqual(CustomAttributeInformation ca)
		{
			return ca.CustomAttributes11.ToString().ToLower() != this.searchAtt.value.ToString().ToLower();
		}

		internal bool CustomAttr12Equal(CustomAttributeInformation ca)
		{
			return ca.CustomAttributes12.ToString().ToLower() == this.searchAtt.value.ToString().ToLower();
		}

		internal bool CustomAttr12NotEqual(CustomAttributeInformation ca)
		{
			return ca.CustomAttributes12.ToString().ToLower() != this.searchAtt.value.ToString().ToLower();
		}

		internal bool CustomAttr13Equal(CustomAttributeInformation ca)
		{
			return ca.CustomAttributes13.ToString().ToLower() == this.searchAtt.value.ToString().ToLower();
		}

		internal bool CustomAttr13NotEqual(CustomAttributeInformation ca)
		{
			return ca.CustomAttributes13.ToString().ToLower() != this.searchAtt.value.ToString().ToLower();
		}

		internal bool CustomAttr14Equal(CustomAttributeInformation ca)
		{
			return ca.CustomAttributes14.ToString().ToLower() == this.searchAtt.value.ToString().ToLower();
		}

		internal bool CustomAttr14NotEqual(CustomAttributeInformation ca)
		{
			return ca.CustomAttributes14.ToString().ToLower() != this.searchAtt.value.ToString().ToLower();
		}

		internal bool CustomAttr15Equal(CustomAttributeInformation ca)
		{
			return ca.CustomAttributes15.ToString().ToLower() == this.searchAtt.value.ToString().ToLower();
		}

		internal bool CustomAttr15NotEqual(CustomAttributeInformation ca)
		{
			return ca.CustomAttributes15.ToString().ToLower() != this.searchAtt.value.ToString().ToLower();
		}
	}

	/// <summary>
	/// splitLicense must hold the SKU id at index 0 and a service name at index 1. SkuIdEquals
	/// reads only index 0, while ServiceNameDiffersAndSucceeded also reads index 1 and throws
	/// IndexOutOfRangeException on a one-element array.
	/// </summary>
	private sealed class LicenseContainsFilter
	{
		public string[] splitLicense;

		internal bool AnySkuMatches(UsersInformation ui)
		{
			// AccountSKUId is cast to IEnumerable<object>, so it must be a sequence of
			// reference-type items such as strings. Any stops at the first SKU whose text equals
			// splitLicense[0], and an empty sequence yields false.
			return ((IEnumerable<object>)ui.AccountSKUId).Any(this.SkuIdEquals);
		}

		internal bool SkuIdEquals(object item)
		{
			// This is an ordinal, case-sensitive match, unlike the lowercased SKU check in
			// SearchCriterion: with splitLicense[0] "ABC", an item "abc" does not match.
			return item.ToString() == this.splitLicense[0];
		}

		internal bool ServiceNameDiffersAndSucceeded(UserServicePair<UsersInformation, ServiceDetails> x)
		{
			// Keeps a service only when its name is not splitLicense[1] and its status lowercases
			// to success. The && short-circuits, so ServiceStatus is not read for the named
			// service.
			return x.svcDetails.ServiceName != this.splitLicense[1] && x.svcDetails.ServiceStatus.ToLower() == "success";
		}
	}

	/// <summary>
	/// Bounds are inclusive on both ends. startDate and endDate apply to CreatedDate, startDatePass
	/// and endDatePass apply to LastPasswordChange, and the country checks compare UsageLocation
	/// with countryCode ignoring case.
	/// </summary>
	private sealed class DateFilter
	{
		public string countryCode;

		public DateTime startDate;

		public DateTime endDate;

		public DateTime startDatePass;

		public DateTime endDatePass;

		internal bool CountryEquals(UsersInformation ui)
		{
			return ui.UsageLocation.ToString().ToLower() == this.countryCode.ToString().ToLower();
		}

		internal bool CountryDiffers(UsersInformation ui)
		{
			return ui.UsageLocation.ToString().ToLower() != this.countryCode.ToString().ToLower();
		}

		/// <summary>
		/// With startDate at 00:00 of one day and endDate at 00:00 the next, a user created at
		/// exactly 00:00 the next day passes, while one created a second later does not.
		/// </summary>
		internal bool CreatedWithinRange(UsersInformation ui)
		{
			return ui.CreatedDate >= this.startDate && ui.CreatedDate <= this.endDate;
		}

		internal bool CreatedOnOrAfterStart(UsersInformation ui)
		{
			return ui.CreatedDate >= this.startDate;
		}

		/// <summary>
		/// The single-date "before" test uses startDate, not endDate, as its upper bound, so it
		/// passes users created at or before that instant.
		/// </summary>
		internal bool CreatedOnOrBeforeStart(UsersInformation ui)
		{
			return ui.CreatedDate <= this.startDate;
		}

		/// <summary>
		/// Runs the same test as CreatedWithinRange, so either can be passed as the predicate.
		/// </summary>
		internal bool CreatedWithinRangeAlt(UsersInformation ui)
		{
			return ui.CreatedDate >= this.startDate && ui.CreatedDate <= this.endDate;
		}

		internal bool PasswordChangeWithinRange(UsersInformation ui)
		{
			return ui.LastPasswordChange >= this.startDatePass && ui.LastPasswordChange <= this.endDatePass;
		}

		internal bool PasswordChangeOnOrAfter(UsersInformation ui)
		{
			return ui.LastPasswordChange >= this.startDatePass;
		}

		/// <summary>
		/// Like CreatedOnOrBeforeStart, the upper bound here is startDatePass, not endDatePass.
		/// </summary>
		internal bool PasswordChangeOnOrBefore(UsersInformation ui)
		{
			return ui.LastPasswordChange <= this.startDatePass;
		}

		internal bool PasswordChangeWithinRangeAlt(UsersInformation ui)
		{
			return ui.LastPasswordChange >= this.startDatePass && ui.LastPasswordChange <= this.endDatePass;
		}
	}

	/// <summary>
	/// Each CustomAttributeNMatcher2 type, like the unsuffixed CustomAttributeNMatcher types
	/// further down, holds one CustomAttributeInformation row and selects users whose email equals
	/// its SmtpAddress ignoring case. The classes differ only in name.
	/// </summary>
	private sealed class CustomAttribute1Matcher2
	{
		public CustomAttributeInformation customInfo;

		/// <summary>
		/// customInfo must be set before this runs as a Where or Any predicate over users.
		/// Addresses that differ only in letter case match, because both sides are lowercased.
		/// </summary>
		internal bool EmailMatches(UsersInformation ui)
		{
			return ui.EmailAddress.ToString().ToLower() == this.customInfo.SmtpAddress.ToString().ToLower();
		}
	}

	private sealed class CustomAttribute2Matcher2
	{
		public CustomAttributeInformation customInfo;

		internal bool EmailMatches(UsersInformation ui)
		{
			return ui.EmailAddress.ToString().ToLower() == this.customInfo.SmtpAddress.ToString().ToLower();
		}
	}

	private sealed class CustomAttribute3Matcher2
	{
		public CustomAttributeInformation customInfo;

		internal bool EmailMatches(UsersInformation ui)
		{
			return ui.EmailAddress.ToString().ToLower() == this.customInfo.SmtpAddress.ToString().ToLower();
		}
	}

	private sealed class CustomAttribute4Matcher2
	{
		public CustomAttributeInformation customInfo;

		internal bool EmailMatches(UsersInformation ui)
		{
			return ui.EmailAddress.ToString().ToLower() == this.customInfo.SmtpAddress.ToString().ToLower();
		}
	}

	private sealed class CustomAttribute5Matcher2
	{
		public CustomAttributeInformation customInfo;

		internal bool EmailMatches(UsersInformation ui)
		{
			return ui.EmailAddress.ToString().ToLower() == this.customInfo.SmtpAddress.ToString().ToLower();
		}
	}

	private sealed class CustomAttribute6Matcher2
	{
		public CustomAttributeInformation customInfo;

		internal bool EmailMatches(UsersInformation ui)
		{
			return ui.EmailAddress.ToString().ToLower() == this.customInfo.SmtpAddress.ToString().ToLower();
		}
	}

	private sealed class CustomAttribute7Matcher2
	{
		public CustomAttributeInformation customInfo;

		internal bool EmailMatches(UsersInformation ui)
		{
			return ui.EmailAddress.ToString().ToLower() == this.customInfo.SmtpAddress.ToString().ToLower();
		}
	}

	private sealed class CustomAttribute8Matcher2
	{
		public CustomAttributeInformation customInfo;

		internal bool EmailMatches(UsersInformation ui)
		{
			return ui.EmailAddress.ToString().ToLower() == this.customInfo.SmtpAddress.ToString().ToLower();
		}
	}

	private sealed class CustomAttribute9Matcher2
	{
		public CustomAttributeInformation customInfo;

		internal bool EmailMatches(UsersInformation ui)
		{
			return ui.EmailAddress.ToString().ToLower() == this.customInfo.SmtpAddress.ToString().ToLower();
		}
	}

	private sealed class CustomAttribute10Matcher2
	{
		public CustomAttributeInformation customInfo;

		internal bool EmailMatches(UsersInformation ui)
		{
			return ui.EmailAddress.ToString().ToLower() == this.customInfo.SmtpAddress.ToString().ToLower();
		}
	}

	private sealed class CustomAttribute11Matcher2
	{
		public CustomAttributeInformation customInfo;

		internal bool EmailMatches(UsersInformation ui)
		{
			return ui.EmailAddress.ToString().ToLower() == this.customInfo.SmtpAddress.ToString().ToLower();
		}
	}

	private sealed class CustomAttribute12Matcher2
	{
		public CustomAttributeInformation customInfo;

		internal bool EmailMatches(UsersInformation ui)
		{
			return ui.EmailAddress.ToString().ToLower() == this.customInfo.SmtpAddress.ToString().ToLower();
		}
	}

	private sealed class CustomAttribute13Matcher2
	{
		public CustomAttributeInformation customInfo;

		internal bool EmailMatches(UsersInformation ui)
		{
			return ui.EmailAddress.ToString().ToLower() == this.customInfo.SmtpAddress.ToString().ToLower();
		}
	}

	private sealed class CustomAttribute14Matcher2
	{
		public CustomAttributeInformation customInfo;

		internal bool EmailMatches(UsersInformation ui)
		{
			return ui.EmailAddress.ToString().ToLower() == this.customInfo.SmtpAddress.ToString().ToLower();
		}
	}

	private sealed class CustomAttribute15Matcher2
	{
		public CustomAttributeInformation customInfo;

		internal bool EmailMatches(UsersInformation ui)
		{
			return ui.EmailAddress.ToString().ToLower() == this.customInfo.SmtpAddress.ToString().ToLower();
		}
	}

	/// <summary>
	/// Mirrors LicenseContainsFilter, except that the service predicate keeps the service named
	/// splitLicense[1] rather than all the others. The same index-0 and index-1 layout of
	/// splitLicense applies.
	/// </summary>
	private sealed class LicenseEqualityFilter2
	{
		public string[] splitLicense;

		internal bool AnySkuMatches(UsersInformation ui)
		{
			return ((IEnumerable<object>)ui.AccountSKUId).Any(this.SkuIdEquals);
		}

		internal bool SkuIdEquals(object item)
		{
			return item.ToString() == this.splitLicense[0];
		}

		internal bool ServiceNameMatchesAndSucceeded(UserServicePair<UsersInformation, ServiceDetails> x)
		{
			// A service passes only when its name equals splitLicense[1] exactly and its status
			// lowercases to success, so "Success" and "SUCCESS" both count.
			return x.svcDetails.ServiceName == this.splitLicense[1] && x.svcDetails.ServiceStatus.ToLower() == "success";
		}
	}

	/// <summary>
	/// Holds one search mapping whose value is compared, ignoring case, against a user field or a
	/// numbered custom attribute. Each Equals method has a NotEquals twin that returns its negation
	/// for the same row.
	/// </summary>
	private sealed class SearchCriterion
	{
		public SearchAttributeMapping searchAtt;

		internal bool AnySkuMatches(UsersInformation ui)
		{
			// Any over the SKU list is false for a user with no SKUs, so such a user fails both
			// this test and AnySkuNotMatches.
			return ((IEnumerable<object>)ui.AccountSKUId).Any(this.SkuIdEqualsSearch);
		}

		internal bool SkuIdEqualsSearch(object item)
		{
			// Both sides are lowercased here, so SKU text that differs from the search value only
			// in case still matches.
			return item.ToString().ToLower() == this.searchAtt.value.ToString().ToLower();
		}

		internal bool AnySkuNotMatches(UsersInformation ui)
		{
			// This is true when every SKU differs from the search value. A user holding the
			// searched SKU fails, as does a user with no SKUs.
			return ((IEnumerable<object>)ui.AccountSKUId).Any() && ((IEnumerable<object>)ui.AccountSKUId).All(this.SkuIdNotEqualsSearch);
		}

		internal bool SkuIdNotEqualsSearch(object item)
		{
			return item.ToString().ToLower() != this.searchAtt.value.ToString().ToLower();
		}

		internal bool DisplayNameEquals(UsersInformation ui)
		{
			// searchAtt.value goes through ToString before lowering, so a non-string value is
			// compared by its text form.
			return ui.DisplayName.ToString().ToLower() == this.searchAtt.value.ToString().ToLower();
		}

		internal bool DisplayNameNotEquals(UsersInformation ui)
		{
			return ui.DisplayName.ToString().ToLower() != this.searchAtt.value.ToString().ToLower();
		}

		internal bool FirstNameEquals(UsersInformation ui)
		{
			return ui.FirstName.ToString().ToLower() == this.searchAtt.value.ToString().ToLower();
		}

		internal bool FirstNameNotEquals(UsersInformation ui)
		{
			return ui.FirstName.ToString().ToLower() != this.searchAtt.value.ToString().ToLower();
		}

		internal bool LastNameEquals(UsersInformation ui)
		{
			return ui.LastName.ToString().ToLower() == this.searchAtt.value.ToString().ToLower();
		}

		internal bool LastNameNotEquals(UsersInformation ui)
		{
			return ui.LastName.ToString().ToLower() != this.searchAtt.value.ToString().ToLower();
		}

		internal bool EmailEquals(UsersInformation ui)
		{
			return ui.EmailAddress.ToString().ToLower() == this.searchAtt.value.ToString().ToLower();
		}

		internal bool EmailNotEquals(UsersInformation ui)
		{
			return ui.EmailAddress.ToString().ToLower() != this.searchAtt.value.ToString().ToLower();
		}

		internal bool DepartmentEquals(UsersInformation ui)
		{
			return ui.Department.ToString().ToLower() == this.searchAtt.value.ToString().ToLower();
		}

		internal bool DepartmentNotEquals(UsersInformation ui)
		{
			return ui.Department.ToString().ToLower() != this.searchAtt.value.ToString().ToLower();
		}

		internal bool TitleEquals(UsersInformation ui)
		{
			return ui.Title.ToString().ToLower() == this.searchAtt.value.ToString().ToLower();
		}

		internal bool TitleNotEquals(UsersInformation ui)
		{
			return ui.Title.ToString().ToLower() != this.searchAtt.value.ToString().ToLower();
		}

		/// <summary>
		/// This reads the Country property, whereas the country checks in DateFilter and
		/// UserDateFilter use UsageLocation.
		/// </summary>
		internal bool CountryEquals(UsersInformation ui)
		{
			return ui.Country.ToString().ToLower() == this.searchAtt.value.ToString().ToLower();
		}

		internal bool CountryNotEquals(UsersInformation ui)
		{
			return ui.Country.ToString().ToLower() != this.searchAtt.value.ToString().ToLower();
		}

		internal bool StateEquals(UsersInformation ui)
		{
			return ui.State.ToString().ToLower() == this.searchAtt.value.ToString().ToLower();
		}

		internal bool StateNotEquals(UsersInformation ui)
		{
			return ui.State.ToString().ToLower() != this.searchAtt.value.ToString().ToLower();
		}

		/// <summary>
		/// The custom attribute predicates take CustomAttributeInformation rows, not users. The
		/// matcher classes can then select users whose email equals a matching row's SmtpAddress.
		/// </summary>
		internal bool CustomAttribute1Equals(CustomAttributeInformation ca)
		{
			return ca.CustomAttributes1.ToString().ToLower() == this.searchAtt.value.ToString().ToLower();
		}

		internal bool CustomAttribute1NotEquals(CustomAttributeInformation ca)
		{
			return ca.CustomAttributes1.ToString().ToLower() != this.searchAtt.value.ToString().ToLower();
		}

		internal bool CustomAttribute2Equals(CustomAttributeInformation ca)
		{
			return ca.CustomAttributes2.ToString().ToLower() == this.searchAtt.value.ToString().ToLower();
		}

		internal bool CustomAttribute2NotEquals(CustomAttributeInformation ca)
		{
			return ca.CustomAttributes2.ToString().ToLower() != this.searchAtt.value.ToString().ToLower();
		}

		internal bool CustomAttribute3Equals(CustomAttributeInformation ca)
		{
			return ca.CustomAttributes3.ToString().ToLower() == this.searchAtt.value.ToString().ToLower();
		}

		internal bool CustomAttribute3NotEquals(CustomAttributeInformation ca)
		{
			return ca.CustomAttributes3.ToString().ToLower() != this.searchAtt.value.ToString().ToLower();
		}

		internal bool CustomAttribute4Equals(CustomAttributeInformation ca)
		{
			return ca.CustomAttributes4.ToString().ToLower() == this.searchAtt.value.ToString().ToLower();
		}

		internal bool CustomAttribute4NotEquals(CustomAttributeInformation ca)
		{
			return ca.CustomAttributes4.ToString().ToLower() != this.searchAtt.value.ToString().ToLower();
		}

		internal bool CustomAttribute5Equals(CustomAttributeInformation ca)
		{
			return ca.CustomAttributes5.ToString().ToLower() == this.searchAtt.value.ToString().ToLower();
		}

		internal bool CustomAttribute5NotEquals(CustomAttributeInformation ca)
		{
			return ca.CustomAttributes5.ToString().ToLower() != this.searchAtt.value.ToString().ToLower();
		}

		internal bool CustomAttribute6Equals(CustomAttributeInformation ca)
		{
			return ca.CustomAttributes6.ToString().ToLower() == this.searchAtt.value.ToString().ToLower();
		}

		internal bool CustomAttribute6NotEquals(CustomAttributeInformation ca)
		{
			return ca.CustomAttributes6.ToString().ToLower() != this.searchAtt.value.ToString().ToLower();
		}

		internal bool CustomAttribute7Equals(CustomAttributeInformation ca)
		{
			return ca.CustomAttributes7.ToString().ToLower() == this.searchAtt.value.ToString().ToLower();
		}

		internal bool CustomAttribute7NotEquals(CustomAttributeInformation ca)
		{
			return ca.CustomAttributes7.ToString().ToLower() != this.searchAtt.value.ToString().ToLower();
		}

		internal bool CustomAttribute8Equals(CustomAttributeInformation ca)
		{
			return ca.CustomAttributes8.ToString().ToLower() == this.searchAtt.value.ToString().ToLower();
		}

		internal bool CustomAttribute8NotEquals(CustomAttributeInformation ca)
		{
			return ca.CustomAttributes8.ToString().ToLower() != this.searchAtt.value.ToString().ToLower();
		}

		internal bool CustomAttribute9Equals(CustomAttributeInformation ca)
		{
			return ca.CustomAttributes9.ToString().ToLower() == this.searchAtt.value.ToString().ToLower();
		}

		internal bool CustomAttribute9NotEquals(CustomAttributeInformation ca)
		{
			return ca.CustomAttributes9.ToString().ToLower() != this.searchAtt.value.ToString().ToLower();
		}

		internal bool CustomAttribute10Equals(CustomAttributeInformation ca)
		{
			return ca.CustomAttributes10.ToString().ToLower() == this.searchAtt.value.ToString().ToLower();
		}

		internal bool CustomAttribute10NotEquals(CustomAttributeInformation ca)
		{
			return ca.CustomAttributes10.ToString().ToLower() != this.searchAtt.value.ToString().ToLower();
		}

		internal bool CustomAttribute11Equals(CustomAttributeInformation ca)
		{
			return ca.CustomAttributes11.ToString().ToLower() == this.searchAtt.value.ToString().ToLower();
		}

		internal bool CustomAttribute11NotEquals(CustomAttributeInformation ca)
		{
			return ca.CustomAttributes11.ToString().ToLower() != this.searchAtt.value.ToString().ToLower();
		}

		internal bool CustomAttribute12Equals(CustomAttributeInformation ca)
		{
			return ca.CustomAttributes12.ToString().ToLower() == this.searchAtt.value.ToString().ToLower();
		}

		internal bool CustomAttribute12NotEquals(CustomAttributeInformation ca)
		{
			return ca.CustomAttributes12.ToString().ToLower() != this.searchAtt.value.ToString().ToLower();
		}

		internal bool CustomAttribute13Equals(CustomAttributeInformation ca)
		{
			return ca.CustomAttributes13.ToString().ToLower() == this.searchAtt.value.ToString().ToLower();
		}

		internal bool CustomAttribute13NotEquals(CustomAttributeInformation ca)
		{
			return ca.CustomAttributes13.ToString().ToLower() != this.searchAtt.value.ToString().ToLower();
		}

		internal bool CustomAttribute14Equals(CustomAttributeInformation ca)
		{
			return ca.CustomAttributes14.ToString().ToLower() == this.searchAtt.value.ToString().ToLower();
		}

		internal bool CustomAttribute14NotEquals(CustomAttributeInformation ca)
		{
			return ca.CustomAttributes14.ToString().ToLower() != this.searchAtt.value.ToString().ToLower();
		}

		internal bool CustomAttribute15Equals(CustomAttributeInformation ca)
		{
			return ca.CustomAttributes15.ToString().ToLower() == this.searchAtt.value.ToString().ToLower();
		}

		internal bool CustomAttribute15NotEquals(CustomAttributeInformation ca)
		{
			return ca.CustomAttributes15.ToString().ToLower() != this.searchAtt.value.ToString().ToLower();
		}
	}

	/// <summary>
	/// Has the same fields and predicates as LicenseContainsFilter. The SKU at splitLicense[0] is
	/// matched case-sensitively, and successful services other than splitLicense[1] are kept.
	/// </summary>
	private sealed class LicenseSplitFilter
	{
		public string[] splitLicense;

		internal bool AnySkuMatches(UsersInformation ui)
		{
			return ((IEnumerable<object>)ui.AccountSKUId).Any(this.SkuIdEquals);
		}

		internal bool SkuIdEquals(object item)
		{
			return item.ToString() == this.splitLicense[0];
		}

		internal bool ServiceNameDiffersAndSucceeded(UserServicePair<UsersInformation, ServiceDetails> x)
		{
			return x.svcDetails.ServiceName != this.splitLicense[1] && x.svcDetails.ServiceStatus.ToLower() == "success";
		}
	}

	/// <summary>
	/// Same as DateFilter, except that CreatedWithinEndOfDay stretches startDate forward by 23
	/// hours 59 minutes 59 seconds.
	/// </summary>
	private sealed class UserDateFilter
	{
		public string countryCode;

		public DateTime startDate;

		public DateTime endDate;

		public DateTime startDatePass;

		public DateTime endDatePass;

		internal bool CountryEquals(UsersInformation ui)
		{
			return ui.UsageLocation.ToString().ToLower() == this.countryCode.ToString().ToLower();
		}

		internal bool CountryDiffers(UsersInformation ui)
		{
			return ui.UsageLocation.ToString().ToLower() != this.countryCode.ToString().ToLower();
		}

		internal bool CreatedWithinRange(UsersInformation ui)
		{
			return ui.CreatedDate >= this.startDate && ui.CreatedDate <= this.endDate;
		}

		internal bool CreatedOnOrAfterStart(UsersInformation ui)
		{
			return ui.CreatedDate >= this.startDate;
		}

		internal bool CreatedOnOrBeforeStart(UsersInformation ui)
		{
			return ui.CreatedDate <= this.startDate;
		}

		internal bool CreatedWithinEndOfDay(UsersInformation ui)
		{
			// For a startDate at 00:00:00 the bound is 23:59:59 the same day, so a creation at
			// 23:59:59.500 falls outside. If startDate carries a time of day, the bound moves the
			// same distance past that time.
			return ui.CreatedDate <= this.startDate.AddHours(23.0).AddMinutes(59.0).AddSeconds(59.0);
		}

		internal bool PasswordChangeWithinRange(UsersInformation ui)
		{
			return ui.LastPasswordChange >= this.startDatePass && ui.LastPasswordChange <= this.endDatePass;
		}

		internal bool PasswordChangeOnOrAfter(UsersInformation ui)
		{
			return ui.LastPasswordChange >= this.startDatePass;
		}

		internal bool PasswordChangeOnOrBefore(UsersInformation ui)
		{
			return ui.LastPasswordChange <= this.startDatePass;
		}

		internal bool PasswordChangeWithinRangeAlt(UsersInformation ui)
		{
			return ui.LastPasswordChange >= this.startDatePass && ui.LastPasswordChange <= this.endDatePass;
		}
	}

	/// <summary>
	/// Identical to CustomAttribute1Matcher2: it matches a user to customInfo by email, ignoring
	/// case.
	/// </summary>
	private sealed class CustomAttribute1Matcher
	{
		public CustomAttributeInformation customInfo;

		internal bool EmailMatches(UsersInformation ui)
		{
			return ui.EmailAddress.ToString().ToLower() == this.customInfo.SmtpAddress.ToString().ToLower();
		}
	}

	private sealed class CustomAttribute2Matcher
	{
		public CustomAttributeInformation customInfo;

		internal bool EmailMatches(UsersInformation ui)
		{
			return ui.EmailAddress.ToString().ToLower() == this.customInfo.SmtpAddress.ToString().ToLower();
		}
	}

	private sealed class CustomAttribute3Matcher
	{
		public CustomAttributeInformation customInfo;

		internal bool EmailMatches(UsersInformation ui)
		{
			return ui.EmailAddress.ToString().ToLower() == this.customInfo.SmtpAddress.ToString().ToLower();
		}
	}

	private sealed class CustomAttribute4Matcher
	{
		public CustomAttributeInformation customInfo;

		internal bool EmailMatches(UsersInformation ui)
		{
			return ui.EmailAddress.ToString().ToLower() == this.customInfo.SmtpAddress.ToString().ToLower();
		}
	}

	private sealed class CustomAttribute5Matcher
	{
		public CustomAttributeInformation customInfo;

		internal bool EmailMatches(UsersInformation ui)
		{
			return ui.EmailAddress.ToString().ToLower() == this.customInfo.SmtpAddress.ToString().ToLower();
		}
	}

	private sealed class CustomAttribute6Matcher
	{
		public CustomAttributeInformation customInfo;

		internal bool EmailMatches(UsersInformation ui)
		{
			return ui.EmailAddress.ToString().ToLower() == this.customInfo.SmtpAddress.ToString().ToLower();
		}
	}

	private sealed class CustomAttribute7Matcher
	{
		public CustomAttributeInformation customInfo;

		internal bool EmailMatches(UsersInformation ui)
		{
			return ui.EmailAddress.ToString().ToLower() == this.customInfo.SmtpAddress.ToString().ToLower();
		}
	}

	private sealed class CustomAttribute8Matcher
	{
		public CustomAttributeInformation customInfo;

		internal bool EmailMatches(UsersInformation ui)
		{
			return ui.EmailAddress.ToString().ToLower() == this.customInfo.SmtpAddress.ToString().ToLower();
		}
	}

	private sealed class CustomAttribute9Matcher
	{
		public CustomAttributeInformation customInfo;

		internal bool EmailMatches(UsersInformation ui)
		{
			return ui.EmailAddress.ToString().ToLower() == this.customInfo.SmtpAddress.ToString().ToLower();
		}
	}

	private sealed class CustomAttribute10Matcher
	{
		public CustomAttributeInformation customInfo;

		internal bool EmailMatches(UsersInformation ui)
		{
			return ui.EmailAddress.ToString().ToLower() == this.customInfo.SmtpAddress.ToString().ToLower();
		}
	}

	private sealed class CustomAttribute11Matcher
	{
		public CustomAttributeInformation customInfo;

		internal bool EmailMatches(UsersInformation ui)
		{
			return ui.EmailAddress.ToString().ToLower() == this.customInfo.SmtpAddress.ToString().ToLower();
		}
	}

	private sealed class CustomAttribute12Matcher
	{
		public CustomAttributeInformation customInfo;

		internal bool EmailMatches(UsersInformation ui)
		{
			return ui.EmailAddress.ToString().ToLower() == this.customInfo.SmtpAddress.ToString().ToLower();
		}
	}

	private sealed class CustomAttribute13Matcher
	{
		public CustomAttributeInformation customInfo;

		internal bool EmailMatches(UsersInformation ui)
		{
			return ui.EmailAddress.ToString().ToLower() == this.customInfo.SmtpAddress.ToString().ToLower();
		}
	}

	private sealed class CustomAttribute14Matcher
	{
		public CustomAttributeInformation customInfo;

		internal bool EmailMatches(UsersInformation ui)
		{
			return ui.EmailAddress.ToString().ToLower() == this.customInfo.SmtpAddress.ToString().ToLower();
		}
	}

	private sealed class CustomAttribute15Matcher
	{
		public CustomAttributeInformation customInfo;

		internal bool EmailMatches(UsersInformation ui)
		{
			return ui.EmailAddress.ToString().ToLower() == this.customInfo.SmtpAddress.ToString().ToLower();
		}
	}

	/// <summary>
	/// Carries one license GUID. MatchesGuid selects LicenseItemMapping entries whose guid equals
	/// it, and LicensePlanGuidFilter reads the same field through GuidFilter.
	/// </summary>
	private sealed class LicenseGuidHolder
	{
		public string guid;

		internal bool MatchesGuid(LicenseItemMapping item)
		{
			return item.guid == this.guid;
		}
	}

	private sealed class LicensePlanGuidFilter
	{
		public string licPlan;

		public LicenseGuidHolder GuidFilter;

		/// <summary>
		/// Both the GUID and the license pack must match, and GuidFilter must be assigned first or
		/// reading its guid throws NullReferenceException. With guid G and licPlan P, only an item
		/// holding both G and P passes, not one holding G under another pack.
		/// </summary>
		internal bool MatchesPlanAndGuid(LicenseItemMapping lmp)
		{
			return lmp.guid == this.GuidFilter.guid && lmp.LicensePack == this.licPlan;
		}
	}

	/// <summary>
	/// Pairs the bulk user being processed with the running progress, and Context.Collection leads
	/// to both the user list and the owning form. Context and selectedUserInfo must therefore both
	/// be set before any method here runs.
	/// </summary>
	private sealed class LicenseAssignmentContext
	{
		public BulkUsersInformation selectedUserInfo;

		public AssignmentProgress Context;

		public Func<UsersInformation, bool> PrimaryFilter;

		public Func<UsersInformation, bool> SecondaryFilter;

		/// <summary>
		/// Updates three labels on the form, so it touches WinForms controls and must run on the
		/// thread that owns them.
		/// </summary>
		internal void ApplyAssignmentDisplay()
		{
			TaskRunner owner = this.Context.Collection.Owner;
			// Reads the first service entry, so ServiceInformation must hold at least one element
			// or the indexing throws.
			owner.fetchStatusLabel.Text = this.selectedUserInfo.ServiceInformation[0].LicensePlan;
			IEnumerable<UsersInformation> matches = this.Context.Collection.userInfoColl.Cast<UsersInformation>().Where(this.ObjectIdMatchesPrincipal);
			// Each ToList re-runs the lazy Where over userInfoColl: once for the count and once
			// more to take the first hit.
			if (matches.ToList().Count > 0)
			{
				owner.fetchUsersLabel.Text = matches.ToList()[0].DisplayName.ToString();
			}
			else
			{
				// When no user's ObjectId text equals the principal name, the label falls back to
				// showing the name itself.
				owner.fetchUsersLabel.Text = this.selectedUserInfo.UserPrincipalName;
			}
			// currentCount comes from the shared progress object and the total from the static
			// bulkUsers list. With currentCount 3 and ten bulk users the label reads "Assigning
			// license for users 3 of 10".
			owner.statusLabel.Text = string.Format("Assigning license for users {0} of {1}", this.Context.currentCount, TaskRunner.bulkUsers.Count);
		}

		/// <summary>
		/// Compares the ObjectId text ordinally with UserPrincipalName.
		/// ObjectIdMatchesPrincipalAlt, B, C and D below run the same test.
		/// </summary>
		internal bool ObjectIdMatchesPrincipal(UsersInformation ui)
		{
			return ui.ObjectId.ToString() == this.selectedUserInfo.UserPrincipalName;
		}

		internal bool ObjectIdMatchesPrincipalAlt(UsersInformation ui)
		{
			return ui.ObjectId.ToString() == this.selectedUserInfo.UserPrincipalName;
		}

		internal bool EmailMatchesPrincipal(UsersInformation ui)
		{
			// Matches by email instead, using ordinal, case-sensitive equality, unlike the
			// lowercased email checks elsewhere in this class set.
			return ui.EmailAddress.ToString() == this.selectedUserInfo.UserPrincipalName;
		}

		internal bool ObjectIdMatchesGraphUser(IUser user)
		{
			// Works on Graph client IUser objects rather than UsersInformation rows. Equals is
			// called on user.ObjectId, so a user with a null ObjectId throws.
			return user.ObjectId.Equals(this.selectedUserInfo.UserPrincipalName);
		}

		internal bool ObjectIdMatchesPrincipalB(UsersInformation ui)
		{
			return ui.ObjectId.ToString() == this.selectedUserInfo.UserPrincipalName;
		}

		internal bool ObjectIdMatchesPrincipalC(UsersInformation ui)
		{
			return ui.ObjectId.ToString() == this.selectedUserInfo.UserPrincipalName;
		}

		internal bool ObjectIdMatchesPrincipalD(UsersInformation ui)
		{
			return ui.ObjectId.ToString() == this.selectedUserInfo.UserPrincipalName;
		}
	}

	/// <summary>
	/// Holds the state shared by one batch: the full user list searched by ApplyAssignmentDisplay
	/// and the form whose labels it updates.
	/// </summary>
	private sealed class UserBatchContext
	{
		public List<UsersInformation> userInfoColl;

		public TaskRunner Owner;
	}

	private sealed class AssignmentProgress
	{
		/// <summary>
		/// Advanced by the caller between users; ApplyAssignmentDisplay only reads it.
		/// </summary>
		public int currentCount;

		public UserBatchContext Collection;
	}

	private sealed class ServiceAccountFilter
	{
		public ServiceDetails serviceInfo;

		/// <summary>
		/// Finds the organization SKU whose AccountId equals this service's AccountSKUId.
		/// </summary>
		internal bool MatchesAccountId(OrganizationInformation a)
		{
			return a.AccountId == this.serviceInfo.AccountSKUId;
		}
	}

	private sealed class ServicePlanContext
	{
		public BulkSelectedLicenses userServicePlan;

		internal bool MatchesLicensePlan(OrganizationInformation a)
		{
			// Matches an organization SKU against the LicensePlan of the selected plan.
			return a.AccountId == this.userServicePlan.LicensePlan;
		}
	}

	private sealed class SkuContext
	{
		public IEnumerable<OrganizationInformation> currentSku;

		internal bool MatchesSkuDetail(ServiceDetails a)
		{
			// currentSku is materialized on every call and its first element is used, so an empty
			// sequence throws ArgumentOutOfRangeException. The status must be exactly "Success",
			// case included, unlike the lowercased status checks above.
			return a.AccountSKUId == this.currentSku.ToList<OrganizationInformation>()[0].AccountId && a.ServiceStatus == "Success";
		}
	}

	private sealed partial class ServiceNameFilter
	{
		public ServiceDetails currentSkuDetail;
	}
}
}
