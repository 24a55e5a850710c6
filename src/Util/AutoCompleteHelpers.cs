// Console auto-complete sources shared by commands.
using System.Collections.Generic;
using System.Linq;
using ZenleVia.PlanetFactory.Databases;

namespace ZenleVia.Util
{
    public static class AutoCompleteHelpers
    {
        public static IEnumerable<string> InternalItemNameAutoComplete()
        {
            // ItemDatabase.Instance.AllData is read at call time, but names are projected only as
            // the caller enumerates the result.
            return ItemDatabase.Instance.AllData.Select(item => item.Name);
        }
    }
}
