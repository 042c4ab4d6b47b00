/*
 * Wraps a native audio filter builder obtained by class and interface identifier from
 * WSInterfaceFactory. The constructor either stores the returned object as IAudioFilterBuilder or
 * throws, so a constructed instance always holds a live interface. Every public method forwards to
 * that interface unchanged: one sets the input stream, and the others return the output stream and
 * the processing, volume, fade and seek sub-interfaces.
 */
namespace Syromex.Multimedia
{
    using Syromex.Multimedia.Interfaces;

    public class AudioFilteBuilder : IAudioFilterBuilder
    {
        /// <summary>
        /// IAudioFilterBuilder接口对象
        /// </summary>
        private IAudioFilterBuilder intf;

        /// <summary>
        /// 构造
        /// </summary>
        public AudioFilteBuilder()
        {
            object comObject;
            // Passes a null outer object, so the instance is not aggregated; any result other than
            // S_OK leaves no interface behind.
            int rst = WSInterfaceFactory.CreateInstance(mmids.CLSID_CMAudioPFilterBuilder, null, 1, mmids.IID_IAudioFilterBuilder, out comObject);
            if (rst == WSErrors.S_OK)
            {
                intf = (IAudioFilterBuilder)comObject;
            }
            else
            {
                // The exception carries the raw result code so callers can tell which creation
                // failure occurred.
                throw new CreateInterfaceException("Could not init VideoFilterBuilder.", rst);
            }
        }

        /// <summary>
        /// 设置输入音频流
        /// </summary>
        /// <param name="pMediaStream">输入的音频流接口</param>
        public void SetInputAudioStream(IMediaStream pMediaStream)
        {
            // No argument check is made here; a null stream goes to the native side as given.
            intf.SetInputAudioStream(pMediaStream);
        }

        /// <summary>
        /// 获取输出的音频流
        /// </summary>
        /// <returns>返回输出的音频流接口</returns>
        public IMediaStream GetOutPutAudioStream()
        {
            return intf.GetOutPutAudioStream();
        }

        /// <summary>
        /// 获取音频处理接口
        /// </summary>
        /// <returns>返回音频处理接口</returns>
        public IAudioProcess GetAudioProcess()
        {
            return intf.GetAudioProcess();
        }

        /// <summary>
        /// 获取音量设置接口
        /// </summary>
        /// <returns>返回音量设置接口</returns>
        public IVolumeSetting GetVolumeSetting()
        {
            return intf.GetVolumeSetting();
        }

        /// <summary>
        /// 获取音量淡入淡出接口
        /// </summary>
        /// <returns>返回音量淡入淡出接口</returns>
        public IAudioFade GetAudioFade()
        {
            return intf.GetAudioFade();
        }

        /// <summary>
        /// 获取音频变速接口
        /// </summary>
        /// <returns>返回音频变速接口</returns>
        public IAudioSeek GetAudioSeek()
        {
            return intf.GetAudioSeek();
        }
    }
}
