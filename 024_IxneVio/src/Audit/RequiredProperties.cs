/*
 * A plain holder of two dates, two integers and two strings, with settable properties and no
 * logic.
 */
using System;

namespace IxneVio.Audit
{
	public class RequiredProperties
	{
		public DateTime CurrentDate { get; set; }
		public int HoursCycle { get; set; }
		public string WorkloadTrim { get; set; }
		public DateTime DtToProcess { get; set; }
		public int LoadStart { get; set; }
		public string Load { get; set; }

	}


}
