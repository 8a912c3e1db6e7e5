/*
 * Event payload pairing the raising object with the changed value; both are set only by the
 * constructor.
 */
using System;

namespace SmartControlLib
{
    public class DataChangedEventArgs<T> : EventArgs
    {
        public object Sender { get; private set; }
        public T Data { get; private set; }

        public DataChangedEventArgs(object sender, T data)
        {
            this.Sender = sender;
            this.Data = data;
        }
    }
}
