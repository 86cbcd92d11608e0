/*
 * Runs a model validation from the command line. It loads the model folder named by the first
 * argument, applies any Setting=Value arguments to the model's settings, and reads the --case,
 * --list and --form options. It then builds a Validator whose callbacks all write to the console
 * and validates the model, and optionally one case and one table listing. The exit code is 2 for
 * missing arguments, 1 when the model's error flag is set afterwards, and 0 otherwise.
 */
using System;
using System.Globalization;
using System.Reflection;
using Belnelia.SupplyChain.PIMS.PimsModelData;
using Belnelia.SupplyChain.PIMS.PimsModelValidation;

namespace ValidateModel
{
    /// <summary>
    /// Example host: does the host program's part and no more.
    /// Usage: ValidateModel MODEL_FOLDER [Setting=Value ...] [--case N] [--list NAME] [--form]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: ValidateModel MODEL_FOLDER [Setting=Value ...] [--case N] [--list NAME] [--form]");
                return 2;
            }

            PimsModel model = new PimsModel(args[0]);
            int nCase = 0;
            string listName = null;
            bool showForm = false;

            // Options may come in any order after the folder. --case and --list take the next
            // argument as their value, and anything else is treated as a setting, so a mistyped
            // flag fails in SetSetting.
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i] == "--case")
                    nCase = int.Parse(args[++i], CultureInfo.InvariantCulture);
                else if (args[i] == "--list")
                    listName = args[++i];
                else if (args[i] == "--form")
                    showForm = true;
                else
                    SetSetting(model, args[i]);
            }

            Validator validator = new Validator(
                (message, color) => Console.WriteLine("[form " + color + "] " + message),
                status => Console.WriteLine("[form status] " + status),
                (severity, message) => Console.WriteLine("[" + severity + "] " + message),
                (id, message, tableCount, tables, row, col, modelName, modelType) =>
                    Console.WriteLine("  assistant: " + id + " tables=" + tableCount + " " + tables.Trim() + " row=" + row + " col=" + col + " model=" + modelName + " type=" + modelType),
                () => Console.WriteLine());
            validator.bShowForm = showForm;
            model.DoValidationReport = true;
            model.m_CurrentCase = nCase;

            validator.Validate(model);
            // Case 0, the default, means no case, so only the model itself is validated.
            if (nCase > 0)
                validator.ValidateCase(model.Tags.Cases(nCase));
            if (listName != null)
                validator.printValidation(model, listName);

            return model.m_bErrorGenerate ? 1 : 0;
        }

        // A Setting=Value argument sets the model setting of that name; these become the model's
        // non-default settings.
        private static void SetSetting(PimsModel model, string argument)
        {
            int pos = argument.IndexOf('=');
            // Rejects an argument with no '=' (pos -1) or with an empty name such as "=5" (pos 0);
            // the value is split off at the first '=' only.
            if (pos <= 0)
                throw new ArgumentException("expected Setting=Value: " + argument);

            PropertyInfo setting = model.Settings.GetType().GetProperty(argument.Substring(0, pos));
            if (setting == null)
                throw new ArgumentException("unknown setting: " + argument);
            // The text is converted to the property's type with invariant culture, so SMALL=1e-6
            // gives the double 0.000001, and a value that does not convert throws.
            setting.SetValue(model.Settings, Convert.ChangeType(argument.Substring(pos + 1), setting.PropertyType, CultureInfo.InvariantCulture));
        }
    }
}
