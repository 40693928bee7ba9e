using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework.Audio;

using NVorbis;

namespace NuclearWinter.Audio
{
    /// <summary>
    /// An Ogg Vorbis sound decoded while it plays, with the controls of a SoundEffectInstance.
    /// </summary>
    public class OggSong : IDisposable
    {
        // Playing songs are kept here: one nobody holds would otherwise be collected mid-play.
        static readonly HashSet<OggSong> sPlayingSongs = new HashSet<OggSong>();

        VorbisReader mReader;
        DynamicSoundEffectInstance mInstance;
        float[] mSamples;
        byte[] mBuffer;
        bool mbEndReached;

        public bool IsLooped { get; set; }

        public float Volume { get { return mInstance.Volume; } set { mInstance.Volume = value; } }
        public float Pitch { get { return mInstance.Pitch; } set { mInstance.Pitch = value; } }
        public float Pan { get { return mInstance.Pan; } set { mInstance.Pan = value; } }

        public SoundState State { get { return mInstance.State; } }

        // Throws when the stream does not hold Ogg Vorbis data.
        public OggSong( Stream _stream )
        {
            mReader = new VorbisReader( _stream, false );
            try
            {
                mInstance = new DynamicSoundEffectInstance( mReader.SampleRate, (AudioChannels)mReader.Channels );
            }
            catch
            {
                mReader.Dispose();
                throw;
            }

            // A tenth of a second per buffer
            mSamples = new float[ mReader.SampleRate / 10 * mReader.Channels ];
            mBuffer = new byte[ mSamples.Length * 2 ];
            mInstance.BufferNeeded += OnBufferNeeded;
        }

        public void Play()
        {
            if( mInstance.State == SoundState.Stopped )
            {
                // NVorbis cannot seek before it has read anything, nor needs to
                if( mReader.SamplePosition != 0 )
                    mReader.SamplePosition = 0;
                mbEndReached = false;
                sPlayingSongs.Add( this );
            }
            mInstance.Play();
        }

        public void Stop()
        {
            mInstance.Stop();
            sPlayingSongs.Remove( this );
        }

        public void Pause()
        {
            mInstance.Pause();
        }

        public void Resume()
        {
            mInstance.Resume();
        }

        void OnBufferNeeded( object _sender, EventArgs _args )
        {
            int iRead = mbEndReached ? 0 : mReader.ReadSamples( mSamples, 0, mSamples.Length );
            if( iRead == 0 && IsLooped && ! mbEndReached )
            {
                // Looping starts the decoder over from the beginning
                mReader.SamplePosition = 0;
                iRead = mReader.ReadSamples( mSamples, 0, mSamples.Length );
            }

            if( iRead == 0 )
            {
                mbEndReached = true;
                // Once the last queued buffer has played, the song is over
                if( mInstance.PendingBufferCount == 0 )
                    Stop();
                return;
            }

            for( int i = 0; i < iRead; i++ )
            {
                short sample = (short)( Math.Clamp( mSamples[ i ], -1f, 1f ) * short.MaxValue );
                mBuffer[ i * 2 ] = (byte)sample;
                mBuffer[ i * 2 + 1 ] = (byte)( sample >> 8 );
            }
            mInstance.SubmitBuffer( mBuffer, 0, iRead * 2 );
        }

        public void Dispose()
        {
            sPlayingSongs.Remove( this );
            mInstance.BufferNeeded -= OnBufferNeeded;
            mInstance.Dispose();
            mReader.Dispose();
        }
    }
}
