// Stand-in for the product's model data library (PimsModelData): enums, host callbacks and the
// anchor of the model-container namespace.
using System;

namespace Belnelia.SupplyChain.PIMS.PimsModelData
{
    public enum PimsModelType
    {
        Matrix,
        Sales,
        Simulation,
        Case
    }

    // Normal must be 0 and Warning 1: Validator sends its held warnings with severity 1.
    public enum MessageSeverityCode
    {
        Normal = 0,
        Warning = 1,
        Error = 2,
        Severe = 3,
        Status = 4
    }

    public enum MaterialType
    {
        Material,
        UncheckedMaterial
    }

    [Flags]
    public enum MaterialUsage
    {
        None = 0,
        Produced = 1,
        Consumed = 2,
        BothRoleUsage = 3
    }

    // Slots of PimsTag.TagMap: the date slots, then the slot that merges them.
    public enum DateType
    {
        DateOneUsage = 0,
        DateTwoUsage = 1,
        MaxDateUsage = 2,       // number of date slots
        MaxMaxUsage = 2         // merged slot, right after the date slots
    }
}

namespace Belnelia.SupplyChain.PIMS.PimsModelData.Delegates
{
    public delegate void NotifyMessageDelegate(int severity, string message);

    public delegate void NotifyErrorAssistantDelegate(string messageID, string message, int tableCount, string tables, string row, string col, string modelName, int modelType);

    public delegate void AddNewLineDelegate();

    public delegate void AddExtendedTagsToMessageDelegate(PimsMessage message, ref string extendedMessage);
}

namespace BelneLia.Psc.PimsModelContainer
{
    // Validator imports this namespace but uses no type of it; this type makes the namespace exist.
    public static class ModelContainer
    {
    }
}
