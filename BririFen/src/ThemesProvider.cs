// ThemesProvider, which UserProfile calls and the first commit does not hold: the names of the DevExpress themes a user may choose
// (the stand-in controls keep the name only; GlobalResources.Theme holds the choice).
using System.Collections.Generic;

namespace BririFen
{
    public static class ThemesProvider
    {
        public static List<string> GetThemes() => new List<string>
        {
            "Material", "MaterialCompact", "Office365", "Moderno", "MetropolisBlue", "Metropolis", "iOS", "Mulberry", "Aqua", "Default"
        };
    }
}
