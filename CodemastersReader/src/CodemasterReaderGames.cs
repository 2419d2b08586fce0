/*
 * Three manager classes that add nothing of their own: each inherits all behaviour from
 * CodemastersExtradata1Manager, passes false to its base constructor, and is tied by its attribute
 * to a separate install manager type.
 */
using GameReaderCommon;

namespace CodemastersReader
{
    [GameInstallManagerAttribute(typeof(CodemastersDirtShowdownInstallManager))]
    public class CodemastersDirtShowdownManager : CodemastersExtradata1Manager
    {
        /// <summary>
        /// Passes the same false argument as the other two classes.
        /// </summary>
        public CodemastersDirtShowdownManager() : base(false)
        { }
    }

    [GameInstallManagerAttribute(typeof(CodemastersDirt2InstallManager))]
    public class CodemastersDirt2Manager : CodemastersExtradata1Manager
    {
        public CodemastersDirt2Manager() : base(false)
        { }
    }

    [GameInstallManagerAttribute(typeof(CodemastersDirt3InstallManager))]
    public class CodemastersDirt3Manager : CodemastersExtradata1Manager
    {
        public CodemastersDirt3Manager() : base(false)
        { }
    }
}
