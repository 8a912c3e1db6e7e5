/*
 * Event handler types for the library, each taking one argument object. They cover text and byte
 * receipt, send errors, TCP server connect, disconnect, datagram and exception notices, and
 * dictionary processing. The last three are the value-change delegates that the sub-device events
 * use, with bool, double and byte[] payloads.
 */
namespace SmartControlLib
{
    public delegate void OnTextReceived(TextReceivedEventArgs<string> e);
    public delegate void OnSendDataError(TextReceivedEventArgs<ConnectClient> e);
    public delegate void OnTcpServerConnected(TcpServerConnectedEventArgs e);
    public delegate void OnTcpServerDisconnected(TcpServerDisconnectedEventArgs e);

    public delegate void OnTcpDatagramReceived(TcpDatagramReceivedEventArgs<byte[]> e);
    public delegate void OnPlaintextReceived(TcpDatagramReceivedEventArgs<string> e);
    /// <summary>
    /// Tcp Serve报错后执行
    /// </summary>
    /// <param name="e">Tcp服务器异常事件信息组合类</param>
    public delegate void OnServerExceptionOccurred(TcpServerExceptionOccurredEventArgs e);
    public delegate void OnDataReceived(TextReceivedEventArgs<byte[]> e);
    public delegate void OnProcessJson(IotDictionary json);

    public delegate void DigitalDataChanged(DataChangedEventArgs<bool> e);//委托DigitalDataChanged事件
    public delegate void AnalogDataChanged(DataChangedEventArgs<double> e);//委托AnalogDataChanged事件
    public delegate void StreamDataChanged(DataChangedEventArgs<byte[]> e);//委托StreamDataChanged事件
}
