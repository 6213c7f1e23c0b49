/*
 * Declares a void delegate type named Empty that takes no parameters.
 */
namespace Fenbera.Applications.DrawAnywhere.StrokeFits
{
    public delegate void Empty();
}
