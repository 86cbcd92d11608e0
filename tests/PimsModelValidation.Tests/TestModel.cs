using System;
using System.Collections.Generic;
using System.IO;
using Belnelia.SupplyChain.PIMS.PimsModelData;
using Belnelia.SupplyChain.PIMS.PimsModelValidation;

namespace PimsModelValidation.Tests
{
    /// <summary>
    /// A model folder written by a test, table by table, in the host's layout, and loaded the way
    /// the host loads it.
    /// </summary>
    internal sealed class TestModel : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "pmv_" + Guid.NewGuid().ToString("N"));

        public TestModel()
        {
            Directory.CreateDirectory(Folder);
        }

        // name may hold a subfolder, e.g. "CASE1/BUY" or "LOCAL/SCD1"; lines are the CSV lines.
        public TestModel Table(string name, params string[] lines)
        {
            string file = Path.Combine(Folder, name + ".csv");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllLines(file, lines);
            return this;
        }

        // A small model: two materials bought and sold, one utility, and a submodel SCD1 that
        // consumes crude ANS and power and produces LPG.
        public TestModel Basic()
        {
            return Table("BUY", "ROWNAMES,TEXT,COST", "ANS,Crude,60")
                .Table("SELL", "ROWNAMES,TEXT,PRICE", "LPG,LPG,40")
                .Table("UTILBUY", "ROWNAMES,TEXT,COST", "KWH,Power,0.05")
                .Table("SCD1", "ROWNAMES,TEXT,ANS", "MBUYANS,Crude,1", "MSALLPG,LPG,-0.1", "MBUYKWH,Power,0.02");
        }

        public PimsModel Load()
        {
            PimsModel model = new PimsModel(Folder);
            model.DoValidationReport = true;
            return model;
        }

        public string Read(string fileName)
        {
            return File.ReadAllText(Path.Combine(Folder, fileName));
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// Console-like host callbacks that record what the Validator sends, one entry a call.
    /// </summary>
    internal sealed class Host
    {
        public readonly List<string> Log = new List<string>();
        public readonly Validator Validator;

        public Host()
        {
            Validator = new Validator(
                (message, color) => Log.Add("form " + color + " " + message),
                status => Log.Add("formstatus " + status),
                (severity, message) => Log.Add(severity + " " + message),
                (id, message, tableCount, tables, row, col, modelName, modelType) =>
                    Log.Add("assist " + id + "|" + message + "|" + tableCount + "|" + tables + "|" + row + "|" + col + "|" + modelName),
                () => Log.Add("blank"));
        }
    }
}
