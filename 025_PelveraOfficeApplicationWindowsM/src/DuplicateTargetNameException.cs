/*
 * Exception for a duplicate target name, carrying a localized message and the Win32Exception that
 * caused it.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Pelvera.Office.Application.WindowsManagement
{
	[Serializable()]
	public class DuplicateTargetNameException: System.Exception
	{
		/// <summary>
		/// Used by serialization to rebuild the exception.
		/// </summary>
		protected DuplicateTargetNameException(SerializationInfo info, StreamingContext context): base(info, context){}

		internal DuplicateTargetNameException(Win32Exception innerException): base(Strings.Get("DuplicateTargetNameException.Message"), innerException){}
	}
}
