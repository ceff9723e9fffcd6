/*
 * Declares the result, button-set, message-kind and default-button enums for message boxes.
 */
namespace SOLRELIO.Common
{
    public enum MessageBoxResult { None, OK, Cancel, Yes, No }

    public enum MessageButtons { OK, Ok = OK, OKCancel, YesNo, YesNoCancel }

    public enum MessageType { Information, Question, Warning, Error }

    /// <summary>
    /// First, Button1 and DefaultButton1 all equal FirstButton (0), and No equals Button2 (1).
    /// </summary>
    public enum MessageDefault { FirstButton, First = FirstButton, Button1 = FirstButton, DefaultButton1 = FirstButton, Button2, No = Button2, Button3 }
}
