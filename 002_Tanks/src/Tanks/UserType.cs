/*
 * How a user signs in; the login request sends it as a number.
 */
namespace Tanks
{
    public enum UserType
    {
        Device = 0,
        Email = 1
    }
}
