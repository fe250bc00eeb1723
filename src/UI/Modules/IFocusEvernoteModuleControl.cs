namespace ObvoTor.UI.Modules
{
    /// <summary>
    /// Контрол, поведение которого может быть кастомизированно при вызове метода <see cref="ObvoTor.UI.EvernoteInspectorHandler.GetInspector">GetInspector</see><br />
    /// </summary>
    public interface IFocusEvernoteModuleControl
    {
        /// <summary>
        /// Возвращает фокус после его установки в объект контрола с целью правильной обработки нажатия
        /// клавишей Tab
        /// </summary>
        void SetTitleFocus();
    }
}
