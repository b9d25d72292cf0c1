/*
 * Runs the library end to end against one data source. A drillhole connection prints its collar
 * field definitions, narrows its selection, and prints each selected hole, then the holes changed
 * and deleted since a fixed cutoff. Its full parameters are saved to a temporary file, and a
 * second connection built from that file shows what the saved selection returns. Two more
 * connections show the aggregate mode and what a connection to a missing source reports.
 */
using System;
using System.IO;
using System.Linq;
using Acquire.Direct.AggregateData;
using Acquire.Direct.Data;
using Acquire.Direct.Definitions;
using Acquire.Direct.Settings;

namespace Acquire.Direct.Example
{
    /// <summary>
    /// Loads holes through acQuire Direct: connects to the data source named on the command line
    /// (holes.txt beside the program by default), narrows the selection, prints the holes, then
    /// saves the parameters and loads them into a second connection.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // GetFullPath makes a relative argument absolute against the current folder. With no
            // argument the file is looked for beside the program, for example bin\holes.txt.
            string dataFile = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "holes.txt"));
            string connectionString = "DRIVER={acQuire};SERVER=" + dataFile + ";UID=geologist;PWD=secret";
            // This one root object creates all four connections below, and each is disposed at the
            // end of its using block.
            ISybeVia direct = SybeViaFactory.CreateSybeVia();

            using (ISybeViaConnection connection = direct.CreateConnection(OperationMode.Drillholes, connectionString))
            {
                Console.WriteLine("Connected: " + connection.Connect());
                Console.WriteLine("Server time: " + connection.GetServerTime().ToString("u"));

                ISelectionOptions options = connection.Options;
                Console.WriteLine("Collar fields:");
                foreach (IField field in options.Collar.Fields)
                    Console.WriteLine("  " + field.Name + " " + field.Type + " length " + field.Length + " precision " + field.Precision);

                // The selection: collars inside a box around the NORTH project, without the hole
                // type, and samples without the laboratory.
                options.SpatialSelection.CoordinateRange.UseIncludeCoordinates = true;
                // The include box runs from east 900 to 1100, north 4900 to 5100 and RL 0 to 1000.
                // A collar at (1000, 5000, 500) falls inside it.
                options.SpatialSelection.CoordinateRange.MinimumInclude = SybeViaFactory.CreateCoordinate(900, 4900, 0);
                options.SpatialSelection.CoordinateRange.MaximumInclude = SybeViaFactory.CreateCoordinate(1100, 5100, 1000);
                // First throws InvalidOperationException when no field has this name, so both
                // removals need the field to exist.
                options.Collar.Fields.Remove(options.Collar.Fields.First(f => f.Name == "HOLETYPE"));
                options.Assay.Fields.Remove(options.Assay.Fields.First(f => f.Name == "LAB"));
                // The edits above only change the Options object; the query below runs after this
                // call.
                connection.ApplySelectionOptions();

                connection.GetDataFromAcquire();
                Console.WriteLine("Holes selected: " + connection.CountAvailable);
                // CountAvailable is read on every pass, and indices run from 0 to CountAvailable -
                // 1.
                for (int i = 0; i < connection.CountAvailable; i++)
                    Print(connection.GetDataEx(i));

                // From here on, CountAvailable reports the holes changed since the cutoff, not the
                // selection counted above.
                connection.GetModifiedDataFromAcquire(new DateTime(2024, 1, 1));
                Console.WriteLine("Changed since 2024-01-01: " + connection.CountAvailable);
                foreach (IObjectID id in connection.GetDeletedObjects())
                    Console.WriteLine("Deleted since 2024-01-01: " + id.Name + " (" + id.ProjectCode + ")");

                string parameterFile = Path.Combine(Path.GetTempPath(), "acquire-direct-example.dtd");
                Console.WriteLine("Parameters saved: " + connection.SaveParams(connection.FullParametersData, parameterFile));
                // The second connection takes its selection from the parameter file, so its collar
                // field list can be compared with the one printed earlier.
                using (ISybeViaConnection saved = direct.CreateConnection(parameterFile, connectionString))
                {
                    saved.GetDataFromAcquire();
                    Console.WriteLine("Holes from the saved parameters: " + saved.CountAvailable + ", collar fields " +
                        string.Join(", ", saved.Options.Collar.Fields.Select(f => f.Name)));
                }
            }

            using (ISybeViaConnection aggregate = direct.CreateConnection(OperationMode.DrillholesAggregate, connectionString))
            {
                aggregate.GetDataFromAcquire();
                IAggregates data = aggregate.GetAggregateData();
                // The arrays are indexed in step with each group's values, so the value at
                // position i is shown with function i and field i.
                string[] functions = data.FunctionNames.ToArray();
                IField[] fields = data.Fields.ToArray();
                foreach (IGroup group in data.Groups)
                {
                    Console.WriteLine("Aggregate " + group.Key + " from " + Format(group.Minimum) + " to " + Format(group.Maximum));
                    int i = 0;
                    foreach (IValueBase value in group.AggregateValues)
                    {
                        Console.WriteLine("  " + functions[i] + " " + fields[i].Name + ": " + Format(value));
                        i++;
                    }
                }
            }

            // The path points to a file that does not exist, so Connect is expected to fail and
            // GetErrors to report why.
            using (ISybeViaConnection bad = direct.CreateConnection(OperationMode.Drillholes, "DRIVER={acQuire};SERVER=" + dataFile + ".missing"))
            {
                Console.WriteLine("Bad connection connected: " + bad.Connect() + ", errors: " + string.Join(" ", bad.GetErrors()));
            }
            // The program returns 0 whatever the connections above reported.
            return 0;
        }

        private static void Print(IAcquireDataEx hole)
        {
            ICollarData collar = hole.Collar;
            Console.WriteLine("Hole " + collar.ID.Name + " (" + collar.ID.ProjectCode + ") at " + Format(collar.Location) +
                " depth " + collar.Depth + ": " + Format(collar.Details));
            foreach (ISurveyData survey in hole.Surveys)
                Console.WriteLine("  survey at " + survey.Depth + " azimuth " + survey.Azimuth + " dip " + survey.Dip + " " + survey.SurveyType);
            foreach (ISampleData sample in hole.Samples)
                Console.WriteLine("  sample " + sample.SampleID + " " + sample.From + "-" + sample.To + " at " + Format(sample.FromCoordinate) +
                    ": " + Format(sample.Details));
            // Geology data comes as pages, and each page holds its own intervals.
            foreach (IGeologyIntervalArray page in hole.Geologies)
                foreach (IGeologyInterval interval in page.Intervals)
                    Console.WriteLine("  geology " + interval.From + "-" + interval.To + ": " + Format(interval.Details));
        }

        private static string Format(ICoordinate point)
        {
            // Prints the axes in the order east, north, RL, for example "1000, 5000, 500".
            return point.East + ", " + point.North + ", " + point.RL;
        }

        private static string Format(System.Collections.Generic.IEnumerable<IDetail> details)
        {
            // Produces name=value pairs separated by spaces, for example "AU=1.2 CU=0.5".
            return string.Join(" ", details.Select(d => d.Name + "=" + d.Value));
        }

        /// <summary>
        /// Picks the text by runtime type. Any value that is neither numeric nor a date is cast to
        /// ITextValue, and a value of any other type throws InvalidCastException.
        /// </summary>
        private static string Format(IValueBase value)
        {
            if (value is INumericValue)
                return ((INumericValue)value).Value.ToString();
            if (value is IDateValue)
                return ((IDateValue)value).Value.ToString();
            // A text value can hold several strings, so they are joined with spaces.
            return string.Join(" ", ((ITextValue)value).Value);
        }
    }
}
