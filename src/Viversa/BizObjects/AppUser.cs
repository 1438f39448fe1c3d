namespace Viversa.BizObjects
{
    /// <summary>The logged-in user.</summary>
    public class AppUser
    {
    }
}
