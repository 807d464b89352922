/*
 * GetBottomBarList returns a new empty list on each call, and Concretize does no work, so a bottom
 * bar built from this view model has no entries.
 */
using System;
using System.Collections.Generic;

using CYTERIA.NavigationSystem;

using CaldaVio.DL;
using Newtonsoft.Json.Linq;

namespace CaldaVio
{
    public class BottomBarViewModel : IViewModel
    {
        public BottomBarViewModel()
        {
        }

        public IEnumerable<Tuple<string, string, string>> GetBottomBarList()
        {
            var result = new List<Tuple<string, string, string>>();
            return result;
        }

        public void Concretize()
        {
        }
    }
}
