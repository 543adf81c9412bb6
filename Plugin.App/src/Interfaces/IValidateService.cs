/*
 * Tells whether a string is a card, phone or quick check-in value.
 */
namespace Plugin.App.Interfaces
{
    public interface IValidateService
    {
        bool Card(string value);
        bool Phone(string value);
        bool QuickCheckin(string value);
    }
}
