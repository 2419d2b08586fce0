/*
 * Status data that carries a game's raw record in the Raw field and hands it out as a plain object
 * through GetRawDataObject.
 */
using Newtonsoft.Json;
using System;

namespace GameReaderCommon
{

    [Serializable]
    public class StatusData<T> : StatusDataBase
    {
        /// <summary>
        /// Kept out of JSON output.
        /// </summary>
        [JsonIgnore]
        public T Raw;

        public StatusData()
        {
        }

        public StatusData(bool InitializeArrays) : base(InitializeArrays)
        {
        }

        /// <summary>
        /// Returns Raw boxed when T is a struct.
        /// </summary>
        public override object GetRawDataObject()
        {
            return Raw;
        }

        #region [Performance] Obsolete properties avoid using them

        /// <summary>
        /// Plain property wrapper over Raw, marked obsolete in favour of reading the field
        /// directly.
        /// </summary>
        [JsonIgnore]
        [Obsolete("[Performance] Avoid accessing RawData property, use Raw field instead")]
        public T RawData
        {
            get
            {
                return Raw;
            }
            set
            {
                Raw = value;
            }
        }

        #endregion
    }
}
