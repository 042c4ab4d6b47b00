using System;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
	/// <summary>
	/// The phone's values of a photo's turn and a message's state as the program's enums and back.
	/// </summary>
	internal static class PacketEnumHelper
	{
		/// <summary>
		/// The phone gives the clockwise turn in degrees; the program keeps the EXIF orientation.
		/// </summary>
		public static PhotoOrientation ToPhotoOrientation(ImageOrientation orientation)
		{
			switch (orientation)
			{
				case ImageOrientation.Left:
					return PhotoOrientation.Rotate90;
				case ImageOrientation.Down:
					return PhotoOrientation.Rotate180;
				case ImageOrientation.Right:
					return PhotoOrientation.Rotate270;
				default:
					return PhotoOrientation.Normal;
			}
		}

		public static ImageOrientation ToImageOrientation(PhotoOrientation orientation)
		{
			switch (orientation)
			{
				case PhotoOrientation.Rotate90:
					return ImageOrientation.Left;
				case PhotoOrientation.Rotate180:
					return ImageOrientation.Down;
				case PhotoOrientation.Rotate270:
					return ImageOrientation.Right;
				default:
					return ImageOrientation.Up;
			}
		}

		public static SmsSendState ToSmsSendState(PacketSmsSendState state)
		{
			switch (state)
			{
				case PacketSmsSendState.InBox:
					return SmsSendState.Received;
				case PacketSmsSendState.Sent:
					return SmsSendState.Sent;
				case PacketSmsSendState.Draft:
					return SmsSendState.Draft;
				case PacketSmsSendState.Pending:
					return SmsSendState.Pending;
				case PacketSmsSendState.Fail:
					return SmsSendState.Failed;
				case PacketSmsSendState.Sending:
					return SmsSendState.Sending;
				default:
					return SmsSendState.Unknow;
			}
		}

		/// <summary>
		/// States the phone has no value for (confirmed, not sent) are sent as sent and failed.
		/// </summary>
		public static PacketSmsSendState ToPacketSmsSendState(SmsSendState state)
		{
			switch (state)
			{
				case SmsSendState.Received:
					return PacketSmsSendState.InBox;
				case SmsSendState.Sent:
				case SmsSendState.Confirmed:
					return PacketSmsSendState.Sent;
				case SmsSendState.Draft:
					return PacketSmsSendState.Draft;
				case SmsSendState.Pending:
					return PacketSmsSendState.Pending;
				case SmsSendState.Failed:
				case SmsSendState.NotSend:
					return PacketSmsSendState.Fail;
				case SmsSendState.Sending:
					return PacketSmsSendState.Sending;
				default:
					return PacketSmsSendState.None;
			}
		}
	}
}
