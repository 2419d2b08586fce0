/*
 * Two attributes that each build an IGameInstallManager through CreateInstance. One instantiates a
 * given type by its parameterless constructor. The other wraps a pak path and uses either
 * GamePakInstallManager or a given type whose constructor takes that path. GameInstallManagerBase
 * holds a UDP port and a Steam install path, both written only through its setters.
 */
using System;

namespace GameReaderCommon
{
    public class GameInstallManagerAttribute : Attribute, IGameInstallManagerAttribute
    {
        public GameInstallManagerAttribute(Type installManagerType)
        {
            InstallManagerType = installManagerType;
        }

        public Type InstallManagerType { get; }

        public IGameInstallManager CreateInstance()
        {
            // Activator throws if the type lacks a public parameterless constructor, and the cast
            // throws if the type does not implement IGameInstallManager.
            return (IGameInstallManager)Activator.CreateInstance(InstallManagerType);
        }
    }

    public class GamePakInstallManagerAttribute : Attribute, IGameInstallManagerAttribute
    {
        public GamePakInstallManagerAttribute(string pakPath)
        {
            PakPath = pakPath;
        }
        public GamePakInstallManagerAttribute(string pakPath, Type pakManagerType)
        {
            PakPath = pakPath;
            PakManagerType = pakManagerType;
        }

        public string PakPath { get; }
        public Type PakManagerType { get; }

        public IGameInstallManager CreateInstance()
        {
            if (PakManagerType == null)
            {
                return new GamePakInstallManager(PakPath);
            }

            // The custom type needs a public constructor that takes the path string.
            return (IGameInstallManager)Activator.CreateInstance(PakManagerType, PakPath);
        }
    }

    public abstract class GameInstallManagerBase
    {
        public int UDPPort { get; private set; }
        public string SteamInstallPath { get; private set; }

        public void SetUDPPort(int port)
        {
            UDPPort = port;
        }

        public void SetSteamInstallPath(string installPath)
        {
            SteamInstallPath = installPath;
        }
    }
}
