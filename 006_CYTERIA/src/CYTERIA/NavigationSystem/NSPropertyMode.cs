/*
 * Flag values are powers of two, so modes combine, e.g. 3 sets both.
 */
using System;

namespace CYTERIA.NavigationSystem
{
    [Flags]
    public enum NSPropertyMode {
        None = 0,
        DistinctUntilChanged = 1,
        RaiseLatestValueOnSubscribe = 2,
    }
}
