using System.Windows;

namespace GartaTia
{
    /// <summary>
    /// 拖放时取鼠标相对某元素的位置（MouseButtonEventArgs.GetPosition 或 DragEventArgs.GetPosition）
    /// </summary>
    public delegate Point GetDragDropPosition(IInputElement theElement);
}
