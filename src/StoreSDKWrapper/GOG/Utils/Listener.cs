/*
 * Creates a listener only when its field is null, and disposes it and then nulls the field, so
 * create and dispose cycles can repeat without making duplicates.
 */
using System;

namespace DRIVE.StoreSDKWrapper.GOG.Utils
{
    public static class Listener
    {
        public static void Create<T>(ref T listener) where T : new()
        {
            if (listener == null)
            {
                listener = new T();
            }
        }

        public static void Dispose<T>(ref T listener) where T : IDisposable
        {
            listener?.Dispose();
            listener = default;
        }
    }
}
