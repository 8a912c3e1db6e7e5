/*
 * Keeps a start time together with a list of row numbers. CompareTo compares startTime only, so
 * sorting a List<JMSect> puts the groups in order of when they start. Every constructor creates
 * Rows, so callers can Add to it without a null check.
 */
using System;
using System.Collections.Generic;

namespace LordeTia
{
    /// <summary>
    /// 将AM曲目按JmType分为四类，每个AMItem.AMType分别分为四类(JmType)
    /// </summary>
    public class JMSect:IComparable<JMSect>
    {
        /// <summary>
        /// 在此时段开始播放此行开始记录的幕
        /// </summary>
        public int startTime;
        /// <summary>
        /// 所有属于此四种类别的幕
        /// </summary>
        public List<int> Rows;

        public JMSect()
        {
            Rows = new List<int>();
        }
        public JMSect(int st)
        {
            startTime = st;
            Rows = new List<int>();
        }
        public JMSect(int st, int row)
        {
            startTime = st;
            Rows = new List<int>();
            Rows.Add(row);
        }

        /// <summary>
        /// If other is null, this throws NullReferenceException.
        /// </summary>
        public int CompareTo(JMSect other)
        {
            return this.startTime.CompareTo(other.startTime);
        }

        public override string ToString()
        {
            // For example, startTime 500 with Rows {3, 7} gives "500 | 3,7,", with a comma after
            // the last row as well.
            string re = startTime.ToString() + " | ";
            for(int j=0;j<Rows.Count;j++)
            {
                re = re + Rows[j].ToString() + ",";
            }
            return re;
        }
    }
}
