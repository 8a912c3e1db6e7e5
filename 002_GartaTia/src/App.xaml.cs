using System.Windows;

namespace GartaTia
{
    /// <summary>
    /// App.xaml 的交互逻辑：启动后打开 MainWindow，窗口自己读取命令行参数
    /// </summary>
    public partial class App : Application
    {
    }
}
