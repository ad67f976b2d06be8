/*
 * Implements the shell's error-handler interface by declining nearly every hook: it tracks no
 * messages, suppresses nothing, marks nothing fatal, and provides no custom message or product
 * info. Its one contribution is to error reports.
 */
using Devart.Shell;
using System;
using System.Text;
using System.Windows.Forms;
namespace ErrorReporting
{
    internal sealed class ErrorReportHandler : IErrorHandler
	{
		public bool ShouldTrackMessages(Control control)
		{
			return false;
		}

		public bool ShouldSuppressException(object sender, Exception exception)
		{
			return false;
		}

		public bool IsMessageException(object sender, Exception exception)
		{
			return false;
		}

		public bool ShouldShowMessageException(object sender, Exception exception)
		{
			return false;
		}

		public string GetCustomMessage(Exception exception)
		{
			return null;
		}

		public bool IsFatalException(object sender, Exception exception)
		{
			return false;
		}

		public IProductInfo GetProductInfo(object sender, Exception exception)
		{
			return null;
		}

		public void AddErrorReportText(ErrorReportInfoType infoType, StringBuilder text, object sender, Exception exception, IProductInfo productInfo, int level)
		{
			// Only the activation-info section gets connection details, appended to the caller's
			// builder; other sections and levels are left unchanged.
			if (infoType == ErrorReportInfoType.ActivationInfo)
			{
				Devart.DbForge.DbForgeUtils.GenerateConnectionsInfo(text);
			}
		}
	}
}
