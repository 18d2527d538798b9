namespace VelreLia.AddIn.Express.Model
{
    public partial class MAPI
    {
        /// <summary>
        /// MAPI property tags: the property id in the high word and its type in the low word
        /// (0x001E an 8-bit string, 0x001F a Unicode string, 0x0102 binary, 0x0003 a 32-bit
        /// integer, 0x000B a boolean, 0x0040 a time, 0x0014 a 64-bit integer, 0x000D an object).
        /// </summary>
        public enum PropTags : uint
        {
            /// <summary>
            /// The enum is uint because PR_OU1, 0x8000001F, is above int.MaxValue. Each value
            /// splits into an id and a type: 0x0FF40003 is id 0x0FF4 with type 0x0003, a 32-bit
            /// integer.
            /// </summary>
            PR_ACCESS = 0x0FF40003,
            PR_ACCESS_LEVEL = 0x0FF70003,
            PR_ATTACHMENT_HIDDEN = 0x7FFE000B,
            PR_ATTACH_CONTENT_ID_W = 0x3712001F,
            PR_ATTACH_SIZE = 0x0E200003,
            PR_CHANGE_KEY = 0x65E20102,
            PR_CLIENT_SUBMIT_TIME = 0x00390040,
            PR_CREATION_TIME = 0x30070040,
            PR_CREATOR_ENTRYID = 0x3FF90102,
            PR_CREATOR_NAME = 0x3FF8001E,
            /// <summary>
            /// A _W member has the same id as the member before it and differs only in the type
            /// word. 0x3FF8001E and 0x3FF8001F are the same property, as an 8-bit and as a Unicode
            /// string.
            /// </summary>
            PR_CREATOR_NAME_W = 0x3FF8001F,
            PR_CREATOR_SIMPLE_DISP_NAME = 0x4038001F,
            PR_DISPLAY_BCC = 0x0E02001E,
            PR_DISPLAY_BCC_W = 0x0E02001F,
            PR_DISPLAY_CC = 0x0E03001E,
            PR_DISPLAY_CC_W = 0x0E03001F,
            PR_DISPLAY_TO = 0x0E04001E,
            PR_DISPLAY_TO_W = 0x0E04001F,
            PR_ENTRYID = 0x0FFF0102,
            PR_HASATTACH = 0x0E1B000B,
            PR_HAS_NAMED_PROPERTIES = 0x664A000B,
            PR_ICS_CHANGE_KEY = 0x66550102,
            PR_INSTANCE_KEY = 0x0FF60102,
            PR_INTERNET_CONTENT = 0x66590102,
            PR_LAST_MODIFICATION_TIME = 0x30080040,
            PR_LAST_MODIFIER_ENTRYID = 0x3FFB0102,
            PR_LAST_MODIFIER_NAME = 0x3FFA001E,
            PR_LAST_MODIFIER_NAME_W = 0x3FFA001F,
            PR_LOCAL_COMMIT_TIME = 0x67090040,
            PR_LONGTERM_ENTRYID_FROM_TABLE = 0x66700102,
            PR_MAPPING_SIGNATURE = 0x0FF80102,
            PR_MDB_PROVIDER = 0x34140102,
            /// <summary>
            /// Type 0x000D marks an object. The attachments and recipients are opened as tables,
            /// not read as a scalar value.
            /// </summary>
            PR_MESSAGE_ATTACHMENTS = 0x0E13000D,
            PR_MESSAGE_FLAGS = 0x0E070003,
            PR_MESSAGE_RECIPIENTS = 0x0E12000D,
            PR_MESSAGE_SIZE = 0x0E080003,
            PR_NORMALIZED_SUBJECT = 0x0E1D001E,
            PR_NORMALIZED_SUBJECT_W = 0x0E1D001F,
            PR_OBJECT_TYPE = 0x0FFE0003,
            // Not a standard tag name: a tag in the named-property range, so it equals no standard tag.
            PR_OU1 = 0x8000001F,
            PR_PARENT_ENTRYID = 0x0E090102,
            PR_PREDECESSOR_CHANGE_LIST = 0x65E30102,
            PR_RECORD_KEY = 0x0FF90102,
            PR_REPLICA_SERVER = 0x6644001E,
            PR_REPLICA_SERVER_W = 0x6644001F,
            /// <summary>
            /// Type 0x0014 is 64-bit, so this value does not fit an int.
            /// </summary>
            PR_REPLICA_VERSION = 0x664B0014,
            PR_SEARCH_KEY = 0x300B0102,
            PR_SENDER_ADDRTYPE_W = 0x0C1E001F,
            PR_SENDER_EMAIL_ADDRESS = 0x0C1F001E,
            PR_SENDER_EMAIL_ADDRESS_W = 0x0C1F001F,
            PR_SENDER_ENTRYID = 0x0C190102,
            PR_SENDER_NAME_W = 0x0C1A001F,
            PR_SENDER_SIMPLE_DISP_NAME = 0x4030001F,
            PR_SENT_REPRESENTING_EMAIL_ADDRESS = 0x0065001E,
            PR_SENT_REPRESENTING_ENTRYID = 0x00410102,
            PR_SENT_REPRESENTING_NAME = 0x0042001E,
            PR_SENT_REPRESENTING_NAME_W = 0x0042001F,
            PR_SENT_REPRESENTING_SIMPLE_DISP_NAME = 0x4031001F,
            PR_SMTP_ADDRESS_W = 0x39FE001F,
            PR_SOURCE_KEY = 0x65E00102,
            PR_STORE_ENTRYID = 0x0FFB0102,
            PR_STORE_RECORD_KEY = 0x0FFA0102,
            PR_STORE_SUPPORT_MASK = 0x340D0003,
            PR_SUBJECT_PREFIX = 0x003D001E,
            PR_SUBJECT_PREFIX_W = 0x003D001F,
            PR_URL_COMP_NAME = 0x10F3001E,
            PR_URL_COMP_NAME_W = 0x10F3001F,
            PR_URL_NAME_W = 0x6707001F
        }
    }
}
