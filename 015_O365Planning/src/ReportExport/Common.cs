/*
 * Sets up a status form from a StatusUpdaterInfo and declares the data types around it.
 * StatusUpdaterFormInitializer keeps the info given to its constructor and applies its texts,
 * cancel option and progress style to a form. StatusUpdaterInfo holds what a caller sets before
 * StatusUpdater.ShowDialog reads it. ExportTaskSettings and its nested classes form a tree that
 * XmlSerializer writes under a Task root element.
 */
using System;
using System.Windows.Forms;
using O365Planning.Common;

namespace ReportExport
{
    internal class StatusUpdaterFormInitializer
    {
        /// <summary>
        /// Read on each InitializeStatusUpdater call, so later changes to the same object take
        /// effect.
        /// </summary>
        private StatusUpdaterInfo _StatusUpdaterInfo;

        public StatusUpdaterFormInitializer(StatusUpdaterInfo StatusUpdaterInfo)
        {
            _StatusUpdaterInfo = StatusUpdaterInfo;
        }


        /// <summary>
        /// Initializes status updater control
        /// </summary>
        /// <param name="frmUpdater">Instace of the status updater form</param>
        public void InitializeStatusUpdater(ref frmstatusUpdater frmUpdater)
        {
            // form and frmUpdater name the same object; frmUpdater stays ref so that
            // ApplyNormalLayout receives the caller's variable.
            var form = frmUpdater;
            form.StartPosition = FormStartPosition.CenterParent;
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            // Null or empty defaults fall back to fixed placeholder texts.
            form.lblDescription.Text = string.IsNullOrEmpty(_StatusUpdaterInfo.DefaultOverAllDescription) ? "Initializing ..." : _StatusUpdaterInfo.DefaultOverAllDescription;
            form.lblCurrentProgress.Text = string.IsNullOrEmpty(_StatusUpdaterInfo.DefaultCurrentDescription) ? "Please wait ..." : _StatusUpdaterInfo.DefaultCurrentDescription;
            if (!_StatusUpdaterInfo.IsCancelButtonNeeded)
            {
                // Disposing the button removes it from the form's controls, so the form has no
                // cancel button at all.
                form.cmdCancel.Dispose();
            }
            switch (_StatusUpdaterInfo.StatusUpdaterType)
            {
                // Block-style bar for progress shown as a share of the total.
                case Common.StatusUpdaterTypeEnum.ShowProgressBarWithPercentage:
                    (form.pgBar).Style = ProgressBarStyle.Blocks;
                    break;
                // Disposing the progress bar removes it from the form; the caption is set before
                // the layout step.
                case Common.StatusUpdaterTypeEnum.ShowNormalWithPercantage:
                    (form.pgBar).Dispose();
                    form.Text = "Collecting data...";
                    ApplyNormalLayout(ref frmUpdater, ref form.lblDescription, ref form.lblCurrentProgress, ref form.cmdCancel);
                    break;
                // Marquee animates continuously without a known total. Other updater types match
                // no case and leave the bar as it is.
                case Common.StatusUpdaterTypeEnum.ShowMarqueeOnly:
                    (form.pgBar).Style = ProgressBarStyle.Marquee;
                    break;
            }
        }

        internal void ApplyNormalLayout(ref frmstatusUpdater frmUpdater, ref Label lblDescription, ref Label lblCurrentProgress, ref Button cmdCancel)
        {
        }
    }
}

namespace O365Planning.Common
{
	/// <summary>
	/// Plain settings holder with no validation. Unset strings stay null, and
	/// InitializeStatusUpdater replaces null or empty descriptions with placeholder texts.
	/// </summary>
	public class StatusUpdaterInfo
	{
		private object _ObjectInstance;

		private string _strCallBackProcedureName;

		private Common.StatusUpdaterTypeEnum _StatusUpdaterType;

		private bool _blnIsCancelButtonNeeded;

		/// <summary>
		/// StatusUpdater.ShowDialog shows the form modelessly when this is true and modally when it
		/// is false.
		/// </summary>
		private bool _ISSynchronousMode;

		private object[] _ArgParams;

		private string _DefaultOverAllDescription;

		private string _DefaultCurrentDescription;

		public string DefaultOverAllDescription
		{
			get
			{
				return _DefaultOverAllDescription;
			}
			set
			{
				_DefaultOverAllDescription = value;
			}
		}

		public string DefaultCurrentDescription
		{
			get
			{
				return _DefaultCurrentDescription;
			}
			set
			{
				_DefaultCurrentDescription = value;
			}
		}

		public object DataCollectorObject
		{
			get
			{
				return _ObjectInstance;
			}
			set
			{
				_ObjectInstance = value;
			}
		}

		public string CallBackProcedureName
		{
			get
			{
				return _strCallBackProcedureName;
			}
			set
			{
				_strCallBackProcedureName = value;
			}
		}

		public Common.StatusUpdaterTypeEnum StatusUpdaterType
		{
			get
			{
				return _StatusUpdaterType;
			}
			set
			{
				_StatusUpdaterType = value;
			}
		}

		public bool IsCancelButtonNeeded
		{
			get
			{
				return _blnIsCancelButtonNeeded;
			}
			set
			{
				_blnIsCancelButtonNeeded = value;
			}
		}

		public bool ISSynchronousMode
		{
			get
			{
				return _ISSynchronousMode;
			}
			set
			{
				_ISSynchronousMode = value;
			}
		}

		public object[] ArgParams
		{
			get
			{
				return _ArgParams;
			}
			set
			{
				_ArgParams = value;
			}
		}
	}
}

namespace O365Planning.Common
{
	/// <summary>
	/// XmlRoot names the serialized root element Task. Nested objects become child elements named
	/// after their properties, and null ones are left out.
	/// </summary>
	[System.Xml.Serialization.XmlRootAttribute("Task")]
	public class ExportTaskSettings
	{
		public string TaskName
		{
			get;
			set;
		}

		public string TaskDescription
		{
			get;
			set;
		}
		public string ModuleName
		{
			get;
			set;
		}
		public ServerInfo ServerDetails
		{
			get;
			set;
		}
		public ReportInfo ReportDetails
		{
			get;
			set;
		}
		public ExportSettings ExportDetails
		{
			get;
			set;
		}
		public EmailSettings EmailDetails
		{
			get;
			set;
		}

		public DatabaseInfo DatabaseDetails
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Extra report options carried in ReportInfo.AdditionalReportDetails.
	/// </summary>
	public class AddsInReport
	{
		public DateTime startDate
		{
			get;
			set;
		}
		public DateTime endDate
		{
			get;
			set;
		}

		public string DateRange
		{
			get;
			set;
		}

		public bool IsSummarize
		{
			get;
			set;
		}


		public string SummarizeType
		{
			get;
			set;
		}
	}

	public class ReportInfo
	{
		public string ReportName
		{
			get;
			set;
		}
		public string ReportCategory
		{
			get;
			set;
		}
		public string ReportText
		{
			get;
			set;
		}
		public string ReportCategoryText
		{
			get;
			set;
		}
		public bool IsTabNeeded
		{
			get;
			set;
		}
		public AddsInReport AdditionalReportDetails
		{
			get;
			set;
		}
	}

	public class ExportSettings
	{
		public bool IsExport
		{
			get;
			set;
		}
		public string ExportPath
		{
			get;
			set;
		}
		public string ExportFormat
		{
			get;
			set;
		}
	}
	public class EmailSettings
	{
		public bool IsEmail
		{
			get;
			set;
		}
		public string SMTPServer
		{
			get;
			set;
		}
		public string FromAddress
		{
			get;
			set;
		}

		public string ToAddress
		{
			get;
			set;
		}

		public bool IsCompressed
		{
			get;
			set;
		}
		public string BodyContent
		{
			get;
			set;
		}
		public string Subject
		{
			get;
			set;
		}
		public string ExportFormat
		{
			get;
			set;
		}
	}

	public class ServerInfo
	{
		public string DirectoryServerName
		{
			get;
			set;
		}
		public string ExchangeServerFQDN
		{
			get;
			set;
		}
		public string ExchangeUserName
		{
			get;
			set;
		}
	}

	public class DatabaseInfo
	{
		public string BackEnd
		{
			get;
			set;
		}

		public bool IsSQLAuthentication
		{
			get;
			set;
		}
	}
	public class TaskSettings
	{
		public string TaskNames
		{
			get;
			set;
		}

		public string Runas
		{
			get;
			set;
		}
		public string ScheduleDesc
		{
			get;
			set;
		}

		public string ReportCategory
		{
			get;
			set;
		}

		public string ServerNameFQDN
		{
			get;
			set;
		}

		public string ExportAs
		{
			get;
			set;
		}
		public string ExportFolder
		{
			get;
			set;
		}

		public string Email
		{
			get;
			set;
		}
		public string ReportName
		{
			get;
			set;
		}

	}


}
