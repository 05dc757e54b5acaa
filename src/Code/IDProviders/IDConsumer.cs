/*
 * Lazily creates one shared IDConsumer whose constructor picks a Windows hardware ID provider;
 * callers reach the provider through Instance.IDProvider.
 */
using System;
using UnityEngine;

namespace SelbeRio.Interface.DRM.Code.IDProviders
{
    public sealed class IDConsumer
    {
        private static IDConsumer _Instance;

        public static IDConsumer Instance
        {
            get
            {
                if (_Instance == null)
                {
                    // Created on the first read of Instance; later reads return this same object.
                    _Instance = new IDConsumer();
                }
                return _Instance;
            }
        }

        /// <summary>
        /// Assigned only by the constructor, so it stays fixed for each instance.
        /// </summary>
        public IDProviderBase IDProvider { get; private set; }

        public IDConsumer()
        {
            IDProvider = new WindowsHardwareIDProvider();
            if (IDProvider == null)
            {
                throw new InvalidProgramException("Failed to detect correct IDProfiver");
            }
        }

        static IDConsumer()
        {
        }
    }
}
