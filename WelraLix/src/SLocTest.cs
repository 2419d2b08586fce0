/*
 * Reads localized strings through SLoc.GetValue from code, once in a method and once in a property
 * getter.
 */
using System.Windows;
using System.Windows.Markup;

namespace WelraLix
{
    [MarkupExtensionReturnType(typeof(string))]
    public class SLocTest
    {
        protected void test()
        {
            SLoc.GetValue("Hello");
        }


        protected string test2
        {
            get
            {
                // Without default text, a missing key makes GetValue return the key itself.
                return SLoc.GetValue("Hello2.");
            }
        }
    }
}
