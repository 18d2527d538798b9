/*
 * The contract AddinModule uses to drive a compose window's files pane. ConvertAttachments fills
 * it through AddFiles, enables it through Disabled and sets ConsumeAttachments.
 * ActOnGrabAttachments calls Show and Hide.
 */
using VelreLia.AddIn.Express.VM;
using VelreLia.AddIn.Express.VM.Model;
using System;
using System.Collections.Generic;

namespace VelreLia.AddIn.Express.Forms
{

    public delegate void AuthSkipChangedEventHandler(object sender, EventArgs e);
    public interface IInspectorAdxFilesForm
    {
        IList<FileVM> SelectedFiles { get; }
        DateTime? ExpirationDateTime { get; }
        byte? MaxFileDownloadsCount { get; }
        SecuritySetting SecuritySetting { get; }
        PasswordSettingsModel SecurityPasswordSettings { get; }
        bool Disabled { get; set; }
        /// <summary>
        /// Consume when the mail's own attachments were moved into the pane, DoNotConsume when the
        /// mail kept them.
        /// </summary>
        AttachmentConsumation ConsumeAttachments { get; set; }

        void AddFileDialog();
        void AddFiles(IDictionary<string, string> files);
        void AddDms4LegalFiles(List<FileModel> files);
        bool PanelVisible { get; }
        void UpdateControl(Action action);
        void Show();
        void Hide();
    }
}
