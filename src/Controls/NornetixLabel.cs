namespace ZalleDex.Controls
{
    /// <summary>
    /// The app's label: a Forms9Patch label, so it also shows HtmlText and honours Lines.
    /// </summary>
    public class NornetixLabel : Forms9Patch.Label
    {
    }
}
