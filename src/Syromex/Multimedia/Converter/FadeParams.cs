/*
 * Holds remotable fade-in and fade-out lengths, tied to the RemoteMediaConverter passed to the
 * constructor.
 */
using System;

namespace Syromex.Multimedia.Converter
{
    class FadeParams : System.MarshalByRefObject , IFadeParams
    {
        RemoteMediaConverter owner;

        public FadeParams(RemoteMediaConverter owner)
        {
            this.owner = owner;
        }

        #region IFadeParams成员

        public double FadeInLength
        {
            get;
            set;
        }

        public double FadeOutLength
        {
            get;
            set;
        }

        /// <summary>
        /// True only when both lengths are exactly zero; any other value, negative ones included,
        /// counts as a fade.
        /// </summary>
        public bool IsEmpty
        {
            get 
            {
                return FadeInLength == 0 && FadeOutLength == 0;
            }
        }

        #endregion
    }
}
