namespace ExchgTaskRunner
{
    partial class ExchgTaskRunner
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Panel headerPanel;
        private System.Windows.Forms.TextBox taskValueBox;
        private System.Windows.Forms.Label taskNameLabel;
        private System.Windows.Forms.Label dateTimeLabel;
        private System.Windows.Forms.Panel detailsPanel;
        private System.Windows.Forms.Panel progressPanel;
        private System.Windows.Forms.Label copyProgressLabel;
        private System.Windows.Forms.Label elapsedTimeLabel;
        private System.Windows.Forms.Label ElapsedLabel;
        private System.Windows.Forms.Button endTaskButton;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Label overallProgressLabel;
        private System.Windows.Forms.Label statusLabel;
        private System.Windows.Forms.Label actionLabel;
        private System.Windows.Forms.Label destinationLabel;
        private System.Windows.Forms.Label reportNameLabel;
        private System.Windows.Forms.Label sourceLabel;
        private System.Windows.Forms.Label reportCategoryLabel;
        private System.Windows.Forms.Timer elapsedTimer;
    }
}
