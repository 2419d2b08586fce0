/*
 * Declares PCars3Manager, which adds nothing to PCars2Manager and is built through its
 * parameterless constructor.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using PCarsSharedMemory.PC2.Enums;
using PCarsSharedMemory.PC2.Reader;
using System.Runtime.ExceptionServices;
using GameReaderCommon.Feedback;
using PCarsSharedMemory.PC2.Models;

namespace PCarsSharedMemory.PC2 {
    public class PCars3Manager : PCars2Manager {
        public PCars3Manager() : base () {

        }
    }
}
