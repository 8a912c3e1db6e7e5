/*
 * Turns audio samples into a scrolling level trace. Add keeps the largest absolute value of each
 * 1024-sample block, turns it into a y coordinate and redraws the Polyline from a queue of the
 * latest points blocks.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace GartaTia
{
    /// <summary>
    /// 在 Polyline 中画出播放音频的电平：每 BlockSize 个采样取一个峰值，保留最近 points 个
    /// </summary>
    public class WavePeaker
    {
        const int BlockSize = 1024;
        private Polyline line;
        private int points;
        private int height;
        private Queue<double> peaks = new Queue<double>();
        private float peak = 0;
        private int count = 0;

        public WavePeaker(Polyline line, int points, int height)
        {
            this.line = line;
            this.points = points;
            this.height = height;
        }

        /// <summary>
        /// 加入一个采样（-1 -- 1）；每满一块更新一次 line.Points
        /// </summary>
        public void Add(float sample)
        {
            peak = Math.Max(peak, Math.Abs(sample));
            if (++count < BlockSize) return;
            // Larger peaks plot higher. With height 100, a peak of 0.25 gives y 75, and peaks of 1
            // or more are clamped to y 0.
            peaks.Enqueue(height * (1 - Math.Min(peak, 1f)));
            if (peaks.Count > points) peaks.Dequeue();
            count = 0;
            peak = 0;

            // The x step assumes a full queue, so until points blocks have arrived the trace
            // covers only the left part of the width.
            double step = line.ActualWidth / points;
            PointCollection pc = new PointCollection(points);
            int i = 0;
            foreach (double y in peaks)
                pc.Add(new Point(step * i++, y));
            line.Points = pc;
        }
    }
}
