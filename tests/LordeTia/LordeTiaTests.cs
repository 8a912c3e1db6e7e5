/*
 * Feeds the fade provider a constant source of ones, so each output sample equals the gain applied
 * to it. This pins the ramp shape, fades that start mid-fade, immediate changes, the pass-through
 * count and the copied DataAvailable payload. A separate test checks that JMSect sorts by start
 * time and formats its row list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LordeTia;
using NAudio.Wave;
using Xunit;

namespace Tests.LordeTia
{
    public class FadeInOutSampleProviderTests
    {
        /// <summary>Stereo at 1000 Hz, so 1 ms is one frame; every sample is 1 until the given count is used up.</summary>
        class ConstSource : ISampleProvider
        {
            /// <summary>
            /// Samples still to deliver. Once this reaches 0, Read returns 0, which acts as end of
            /// stream.
            /// </summary>
            int left;
            public ConstSource(int samples = int.MaxValue) { left = samples; }
            public WaveFormat WaveFormat { get; } = WaveFormat.CreateIeeeFloatWaveFormat(1000, 2);
            public int Read(float[] buffer, int offset, int count)
            {
                int n = Math.Min(count, left);
                for (int i = 0; i < n; i++) buffer[offset + i] = 1f;
                left -= n;
                return n;
            }
        }

        // Reads the given frames, checks the full count came back and both channels agree, returns each frame's gain.
        static double[] Gains(FadeInOutSampleProvider fade, int frames)
        {
            var buffer = new float[frames * 2];
            Assert.Equal(buffer.Length, fade.Read(buffer, 0, buffer.Length));
            for (int i = 0; i < frames; i++) Assert.Equal(buffer[2 * i], buffer[2 * i + 1]);
            // Rounding to four places absorbs float error, such as 0.2f not being exactly 0.2.
            return Enumerable.Range(0, frames).Select(i => Math.Round(buffer[2 * i], 4)).ToArray();
        }

        [Fact]
        public void StartsSilentThenFadeReachesTargetAtItsLastFrameAndHolds()
        {
            var fade = new FadeInOutSampleProvider(new ConstSource(), true);
            Assert.Equal(new[] { 0.0, 0.0 }, Gains(fade, 2));
            fade.BeginFadeTo(4, 0.8f);
            // A 4 ms fade is 4 frames here. The first frame is still 0, then the gain rises 0.2
            // per frame, reaches 0.8 on the fourth step and holds there.
            Assert.Equal(new[] { 0, 0.2, 0.4, 0.6, 0.8, 0.8, 0.8 }, Gains(fade, 7));
        }

        [Fact]
        public void FadeOutMidFadeStartsFromCurrentGainAndStaysSilent()
        {
            var fade = new FadeInOutSampleProvider(new ConstSource(), true);
            fade.BeginFadeTo(4, 1f);
            Assert.Equal(new[] { 0, 0.25 }, Gains(fade, 2));
            // Two frames into a 0→1 fade over 4 frames, the gain for the next frame is 0.5.
            Assert.Equal(0.5f, fade.currentAmplifyFactor);
            fade.BeginFadeOut(2);
            // The fade-out starts from the current 0.5 and steps 0.25 per frame to 0, then stays
            // silent.
            Assert.Equal(new[] { 0.5, 0.25, 0, 0, 0 }, Gains(fade, 5));
        }

        [Fact]
        public void ZeroLengthFadeAndSettingTheFactorTakeEffectAtOnce()
        {
            var fade = new FadeInOutSampleProvider(new ConstSource(), true);
            fade.BeginFadeTo(0, 0.5f);
            // A zero-length fade applies its target from the first frame.
            Assert.Equal(new[] { 0.5, 0.5 }, Gains(fade, 2));
            fade.BeginFadeTo(1000, 1f);
            // Setting the factor directly replaces the pending 1000 ms fade at once.
            fade.currentAmplifyFactor = 0.3f;
            Assert.Equal(new[] { 0.3, 0.3 }, Gains(fade, 2));
        }

        [Fact]
        public void ReadReturnsSourceCountAndRaisesACopyOfTheSamples()
        {
            var fade = new FadeInOutSampleProvider(new ConstSource(6), true) { currentAmplifyFactor = 0.5f };
            var events = new List<DataOutEventArgs>();
            fade.DataAvailable += (s, e) => events.Add(e);
            var buffer = new float[10];
            // With offset 2 and count 8 but only 6 samples left in the source, Read returns the
            // source's 6.
            Assert.Equal(6, fade.Read(buffer, 2, 8));
            // Overwriting the caller's buffer does not change the already-raised event data, so
            // the event holds its own copy.
            buffer[2] = 9;
            // An exhausted source still raises DataAvailable, with a length of 0.
            Assert.Equal(0, fade.Read(buffer, 0, 10));
            Assert.Equal(new[] { 0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 0.5f }, events[0].Buffer);
            Assert.Equal(new[] { 6, 0 }, events.Select(e => e.BufferLength));
            Assert.All(events, e => Assert.Equal(2, e.Channels));
        }
    }

    public class JMSectTests
    {
        [Fact]
        public void SectionsSortByStartTimeAndPrintTheirRows()
        {
            // The second constructor argument seeds the first row, JMSect(0) has none, and
            // ToString prints "start | " followed by each row and a comma.
            var sects = new List<JMSect> { new JMSect(1200, 3), new JMSect(0), new JMSect(500, 1) };
            sects[0].Rows.Add(5);
            sects.Sort();
            Assert.Equal(new[] { "0 | ", "500 | 1,", "1200 | 3,5," }, sects.Select(s => s.ToString()));
        }
    }
}
