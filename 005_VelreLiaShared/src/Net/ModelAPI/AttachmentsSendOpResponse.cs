/*
 * Two response shapes: supported languages with the user's language, and a send operation's
 * result. The result's constructor starts all four collections empty, so callers can add to them
 * or count them straight away.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace VelreLia.Shared.Net.ModelAPI
{
public class SupportedLangsResponse
{
    public List<string> Languages;
    public string UserLanguage;
}

public class AttachmentsSendOpResponse
{
	public AttachmentsSendOpResponse()
	{
		DownloadSlots = new Collection<AttachmentsSendOpRequestDownloadSlot>();
		Files = new Collection<AttachmentsSendOpRequestFile>();
		RejectedEmailAddresses = new List<string>(0);
		RejectedFileTags = new List<string>(0);
	}

	public ICollection<AttachmentsSendOpRequestDownloadSlot> DownloadSlots { get; set; }

	public ICollection<AttachmentsSendOpRequestFile> Files { get; set; }

	public ICollection<string> RejectedFileTags { get; set; }

	public ICollection<string> RejectedEmailAddresses { get; set; }

	/// <summary>
	/// &amp;&amp; binds tighter than ||, so each null test guards only its own Count; the result is
	/// true if either rejection list has an entry.
	/// </summary>
	public bool HasRejectedItems
	{
		get
		{
			return RejectedEmailAddresses != null && RejectedEmailAddresses.Count > 0 ||
				   RejectedFileTags != null && RejectedFileTags.Count > 0;
		}
	}
}
}
