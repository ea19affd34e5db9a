// Stands in for Acr.Reactive (not served by the registry): the one extension the app calls, written
// from its caller (BleCommunicationService.ConnectWaitDevice).
using System;

namespace Acr.Reactive
{
    public static class ObserverExtensions
    {
        /// <summary>Hands the observer its one value and completes it.</summary>
        public static void Respond<T>(this IObserver<T> observer, T value)
        {
            observer.OnNext(value);
            observer.OnCompleted();
        }
    }
}
