namespace ZALRELIN.Device
{
	/// <summary>
	/// Values the Symbian content access API takes: the content store targets opened with
	/// DAOpenCA and the parts of a message's info field.
	/// </summary>
	internal static class SymbianConstants
	{
		/// <summary>
		/// Content store targets.
		/// </summary>
		internal enum DataMsg
		{
			CA_TARGET_DATA_PIM_CONTACT = 1,
			CA_TARGET_DATA_MSG_SMS = 4,
			CA_TARGET_DATA_MSG_RENVATEC = 5,
		}

		/// <summary>
		/// Data format, text coding, status and type of a message.
		/// </summary>
		internal enum SMSConstants
		{
			CA_DATA_MSG_FORMAT_TEXT = 1,
			CA_TEXTCODING_GSM7BIT = 1,

			CA_DATA_MSG_STATUS_SENT = 2,
			CA_DATA_MSG_STATUS_UNREAD = 4,
			CA_DATA_MSG_STATUS_READ = 5,
			CA_DATA_MSG_STATUS_DRAFT = 6,
			CA_DATA_MSG_STATUS_FAILED = 7,
			CA_DATA_MSG_STATUS_WAITING = 12,

			CA_DATA_MSG_TYPE_INBOX = 1,
			CA_DATA_MSG_TYPE_RENVATEC = 3,
		}
	}
}
