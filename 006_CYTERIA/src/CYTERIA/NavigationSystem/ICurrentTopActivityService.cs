/*
 * Declares a service that records the current top Android activity and can be observed for
 * Activity values.
 */
using System;
using Android.App;

namespace CYTERIA.NavigationSystem
{
    public interface ICurrentTopActivityService : IObservable<Activity>
    {
        void SetCurrentTopActivity(Activity activity);
        Activity Activity { get; }
    }
}
