// Stands in for the SAPBlazorAlert library's model, which NuGet does not serve.
using System;

namespace SAPBlazorAlert.Model
{
    public class SAPToast
    {
        public string Title { get; set; }
        public SAPAlertType AlertType { get; set; }
        /// <summary>
        /// Zero keeps the toast until it is clicked.
        /// </summary>
        public TimeSpan AutoCloseDelay { get; set; }
    }

    public enum SAPAlertType
    {
        Info,
        Success,
        Danger
    }

    public enum SAPToastAreatPosition
    {
        TopRight
    }

    /// <summary>
    /// New toasts go below the ones shown.
    /// </summary>
    public enum SAPToastDirection
    {
        Down
    }
}
