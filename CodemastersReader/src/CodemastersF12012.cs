/*
 * Four manager classes built on CodemastersManager, each linked by its attribute to its own
 * install manager type and each overriding GD_CarModel to report the same fixed car model string.
 * They differ only in the constructor flag: the first three pass false, the last passes true.
 */
using GameReaderCommon;

namespace CodemastersReader
{
    [GameInstallManagerAttribute(typeof(CodemasterF12012InstallManager))]
    public class CodemastersF12012Manager : CodemastersManager
    {
        public CodemastersF12012Manager() : base(false)
        {

        }

        /// <summary>
        /// Returns a constant whatever the game data holds.
        /// </summary>
        protected override string GD_CarModel()
        {
            return "F1";
        }
    }

    [GameInstallManagerAttribute(typeof(CodemasterF12013InstallManager))]
    public class CodemastersF12013Manager : CodemastersManager
    {
        public CodemastersF12013Manager() : base(false)
        {

        }

        protected override string GD_CarModel()
        {
            return "F1";
        }
    }

    [GameInstallManagerAttribute(typeof(CodemasterF12014InstallManager))]
    public class CodemastersF12014Manager : CodemastersManager
    {
        public CodemastersF12014Manager() : base(false)
        {

        }

        protected override string GD_CarModel()
        {
            return "F1";
        }
    }

    [GameInstallManagerAttribute(typeof(CodemasterF12015InstallManager))]
    public class CodemastersF12015Manager : CodemastersManager
    {
        /// <summary>
        /// The only class in this group that passes true to the base constructor.
        /// </summary>
        public CodemastersF12015Manager() : base(true)
        {

        }

        protected override string GD_CarModel()
        {
            return "F1";
        }
    }
}
