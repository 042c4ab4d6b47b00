namespace Syromex.Multimedia
{
	using Syromex.Multimedia.Interfaces;

	/// <summary>
	/// Thin wrapper around a native video filter builder, the video counterpart of
	/// AudioFilteBuilder: the COM object is created in the constructor and every member forwards
	/// to it.
	/// </summary>
	public class VideoFilterBuilder : IVideoFilterBuilder
	{
		private IVideoFilterBuilder intf;

		public VideoFilterBuilder()
		{
			object comObject;
			int rst = WSInterfaceFactory.CreateInstance(mmids.CLSID_CMPVideoFilterBuilder, null, 1, mmids.IID_IVideoFilterBuilder, out comObject);
			if (rst == WSErrors.S_OK)
			{
				intf = (IVideoFilterBuilder)comObject;
			}
			else
			{
				throw new CreateInterfaceException("Could not init VideoFilterBuilder.", rst);
			}
		}

		public void SetInputVideoStream(IMediaStream pMediaStream)
		{
			intf.SetInputVideoStream(pMediaStream);
		}

		public IMediaStream GetOutPutVideoStream()
		{
			return intf.GetOutPutVideoStream();
		}

		public IVideoResizer GetVideoResizer()
		{
			return intf.GetVideoResizer();
		}

		public IVideoCompositor GetVideoCompositor()
		{
			return intf.GetVideoCompositor();
		}
	}
}
