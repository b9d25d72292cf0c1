/*
 * Checks the drillhole data that a Direct connection loads from the DirectData holes file. This
 * covers hole counts and per-hole collars, surveys, samples and geology; narrowing by field and
 * spatial selection; changes and deletions since a time; the server clock; per-group aggregates;
 * cache tables; field definitions; and geophysics pages. Most tests open a connection and may
 * change its Options, then call ApplySelectionOptions or ResetSelection. They then load with
 * GetDataFromAcquire and read holes by index with GetData. The last test writes its own small file
 * so that filtering by geophysics run and priority can be traced row by row.
 */
using System;
using System.Linq;
using Acquire.Direct;
using Acquire.Direct.AggregateData;
using Acquire.Direct.Data;
using Acquire.Direct.Definitions;
using Acquire.Direct.Settings;
using Xunit;

namespace Acquire.Tests.Direct
{
    public class DirectDataTests
    {
        [Fact]
        public void LoadsEveryHoleWithCollarSurveysSamplesAndGeology()
        {
            using (ISybeViaConnection connection = DirectData.Open())
            {
                // CountAvailable throws until data has been loaded. After loading, the file gives
                // four holes, at indices 0 to 3.
                Assert.Throws<SybeViaException>(() => connection.CountAvailable);
                Assert.True(connection.GetDataFromAcquire());
                Assert.Equal(4, connection.CountAvailable);

                IAcquireData hole = connection.GetData(0);
                Assert.Equal("DH001", hole.Collar.ID.Name);
                Assert.Equal("NORTH", hole.Collar.ID.ProjectCode);
                Assert.Equal(5000.0, hole.Collar.Location.North);
                Assert.Equal(new double?[] { -60, -58 }, hole.Surveys.Select(s => s.Dip));
                Assert.Equal(new[] { "S0001", "S0002" }, hole.Samples.Select(s => s.SampleID));
                // The last sample's from coordinate lies 1.0 east of 1000.0, compared to six
                // decimal places.
                Assert.Equal(1.0, hole.Samples.Last().FromCoordinate.East.Value - 1000.0, 6);
                Assert.Equal("GRANITE", hole.Geologies.Single().Intervals.Last().Details.Single(d => d.Name == "ROCK").Value);
                // GetDataEx for index 2 carries exactly one assay entry.
                Assert.Single(connection.GetDataEx(2).AssayData);
                // Index 4 is one past the last of the four holes.
                Assert.Throws<SybeViaException>(() => connection.GetData(4));
            }
        }

        [Fact]
        public void SelectionNarrowsHolesAndFields()
        {
            using (ISybeViaConnection connection = DirectData.Open())
            {
                connection.Connect();
                // Removing LAB from the assay fields and setting a minimum include coordinate take
                // effect through ApplySelectionOptions. The load then keeps only DH004, with no
                // LAB detail on its sample.
                connection.Options.Assay.Fields.Remove(connection.Options.Assay.Fields.First(f => f.Name == "LAB"));
                connection.Options.SpatialSelection.CoordinateRange.UseIncludeCoordinates = true;
                connection.Options.SpatialSelection.CoordinateRange.MinimumInclude = SybeViaFactory.CreateCoordinate(2050, 0, 0);
                connection.ApplySelectionOptions();
                Assert.True(connection.GetDataFromAcquire());
                Assert.DoesNotContain(connection.GetData(0).Samples.Single().Details, d => d.Name == "LAB");
                Assert.Equal("DH004", connection.GetData(0).Collar.ID.Name);
                Assert.Equal(1, connection.CountAvailable);
            }
        }

        [Fact]
        public void ModifiedAndDeletedSinceATime()
        {
            using (ISybeViaConnection connection = DirectData.Open())
            {
                // Since the given time, two holes changed, returned as DH002 then DH003, and one
                // hole, DH000 of project NORTH, was deleted.
                Assert.True(connection.GetModifiedDataFromAcquire(new DateTime(2024, 1, 1)));
                Assert.Equal(new[] { "DH002", "DH003" }, Enumerable.Range(0, connection.CountAvailable).Select(i => connection.GetData(i).Collar.ID.Name));
                Assert.Equal(new DateTime(2024, 3, 9, 16, 0, 0), connection.GetData(0).DataAccessTime);
                IObjectID deleted = connection.GetDeletedObjects().Single();
                Assert.Equal("DH000", deleted.Name);
                Assert.Equal("NORTH", deleted.ProjectCode);
            }
        }

        [Fact]
        public void ServerTimeIsTheServersClock()
        {
            using (ISybeViaConnection connection = DirectData.Open())
                Assert.InRange(connection.GetServerTime(), DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
        }

        [Fact]
        public void AggregatesComeOnlyInAnAggregateMode()
        {
            // One connection in aggregate mode and one in plain drillhole mode, so the test can
            // show that only the first yields aggregates.
            using (ISybeViaConnection connection = DirectData.Open(OperationMode.DrillholesAggregate))
            using (ISybeViaConnection holes = DirectData.Open())
            {
                connection.GetDataFromAcquire();
                IAggregates aggregates = connection.GetAggregateData();
                IGroup south = aggregates.Groups.Single(g => g.Key == "SOUTH");
                // Function names come in column order. SOUTH's first value is the numeric MAX,
                // 150; its third is the LIST of its holes, DH003 and DH004; and its last is the
                // date MAX.
                Assert.Equal(new[] { "MAX", "SUM", "LIST", "MAX" }, aggregates.FunctionNames);
                Assert.Equal(150.0, ((INumericValue)south.AggregateValues.First()).Value);
                Assert.Equal(new[] { "DH003", "DH004" }, ((ITextValue)south.AggregateValues.ElementAt(2)).Value);
                Assert.Equal(new DateTime(2024, 7, 3, 9, 46, 40), ((IDateValue)south.AggregateValues.Last()).Value);
                // The SOUTH group's single polygon has four points, and its maximum east is 2100.
                Assert.Equal(4, south.Polygons.Single().Points.Count());
                Assert.Equal(2100.0, south.Maximum.East);

                holes.GetDataFromAcquire();
                // Plain drillhole mode refuses GetAggregateData with SybeViaException.
                Assert.Throws<SybeViaException>(() => holes.GetAggregateData());
            }
        }

        [Fact]
        public void CacheTablesFollowCachingAndDeletion()
        {
            string profile = DirectData.TempFile();
            using (ISybeViaConnection connection = DirectData.Open())
            {
                connection.Connect();
                // The profile is saved before caching is turned on, and CacheProfile reads it at
                // the end.
                connection.SaveParams(connection.FullParametersData, profile);
                connection.IsCacheData = true;
                connection.GetDataFromAcquire();
                // After loading with caching on, ResetSelection gives each section its cache table
                // name; the geology section's name carries LITHOLOGY after CACHE_GEOLOGY.
                connection.ResetSelection();
                Assert.Equal("CACHE_COLLAR", connection.Options.Collar.CacheTableName);
                Assert.Equal("CACHE_GEOLOGY LITHOLOGY", connection.Options.Geology.Single().CacheTableName);

                // After DeleteCacheTables and another reset, the collar has no cache table name.
                connection.DeleteCacheTables();
                connection.ResetSelection();
                Assert.Null(connection.Options.Collar.CacheTableName);
                Assert.True(connection.CacheProfile(profile));
            }
        }

        [Fact]
        public void FieldDefinitionsComeFromTheData()
        {
            using (ISybeViaConnection connection = DirectData.Open())
            {
                connection.Connect();
                // The field definition getters are called on the concrete SybeViaConnection, so
                // the interface is cast to it.
                SybeViaConnection direct = (SybeViaConnection)connection;
                // Definitions come back in the requested order: EAST is a double of length 8 and
                // precision 1, and HOLEID is a string of length 5 with precision -1.
                IField[] collar = direct.GetCollarFieldDefinitions(new[] { "EAST", "HOLEID" });
                Assert.Equal(FieldType.Double, collar[0].Type);
                Assert.Equal(FieldType.String, collar[1].Type);
                Assert.Equal(new[] { 8, 5 }, collar.Select(f => f.Length));
                Assert.Equal(new[] { 1, -1 }, collar.Select(f => f.Precision));
                // AU reports ppm and is not a code field, while GAMMA reports cps.
                IAssayField gold = direct.GetAssayFieldDefinitions(new[] { "AU" }, 0).Single();
                Assert.Equal("ppm", gold.Units);
                Assert.False(gold.IsCode);
                Assert.Equal("cps", direct.GetGeophysicsFieldDefinitions(new[] { "GAMMA" }, 0, 0).Single().Units);
            }
        }

        [Fact]
        public void GeophysicsPagesLoadWhenEnabled()
        {
            using (ISybeViaConnection connection = DirectData.Open())
            {
                // Enabling geophysics and resetting the selection gives one geophysics section
                // with one page, whose depth field is DEPTH and whose required run is 0.
                connection.IsGeophysicsEnabled = true;
                connection.ResetSelection();
                IGeophysicsSettings page = connection.Options.Geophysics.Single().Pages.Single();
                Assert.Equal("DEPTH", page.DepthField.Name);
                Assert.Equal(0, page.RequiredRun);

                connection.GetDataFromAcquire();
                // The first hole's last reading sits at depth 0.15 on run 1.
                IGeophysicInterval reading = connection.GetData(0).Geophysics.Single().Pages.Single().Intervals.Last();
                Assert.Equal(0.15, reading.Depth);
                Assert.Equal(1.0, reading.Run);
            }
        }

        [Fact]
        public void GeophysicsSelectionReachesTheEngine()
        {
            string file = DirectData.TempFile();
            // One hole, G1, with three density readings: run 1 priority 2 at depth 0.5, run 2
            // priority 1 at 0.5, and run 2 priority 2 at 1.5.
            System.IO.File.WriteAllText(file, "[COLLAR]\nHOLEID|PROJECT|EAST|NORTH|RL|DEPTH\nG1|P|0|0|0|10\n" +
                "[GEOPHYSICS DENSITY]\nHOLEID|PROJECT|FROM|TO|DEPTH|STEP|RUN|PRIORITY|DENS|SUSC\n" +
                "G1|P|0|1|0.5|1|1|2|2.6|0.1\nG1|P|0|1|0.5|1|2|1|2.7|0.2\nG1|P|1|2|1.5|1|2|2|2.8|0.3\n");
            using (ISybeViaConnection connection = SybeViaFactory.CreateSybeVia().CreateConnection(OperationMode.Drillholes, "SERVER=" + file))
            {
                connection.IsGeophysicsEnabled = true;
                IGeophysicsSettings page = connection.Options.Geophysics.Single().Pages.Single();
                page.Fields.Remove(page.Fields.First(f => f.Name == "SUSC"));
                // Requiring both run 2 and priority 2 leaves only the third reading, at depth 1.5,
                // and SUSC is dropped from its details.
                page.SelectOnlyRun = page.SelectOnlyPriority = true;
                page.RequiredRun = 2;
                page.RequiredPriority = 2;
                connection.ApplySelectionOptions();

                Assert.True(connection.GetDataFromAcquire());
                IGeophysicInterval reading = connection.GetData(0).Geophysics.Single().Pages.Single().Intervals.Single();
                Assert.Equal(1.5, reading.Depth);
                Assert.DoesNotContain(reading.Details, d => d.Name == "SUSC");
                // Assigning the parameters back to themselves round-trips the settings. The page
                // is read again afterwards, and both filters and their required values of 2
                // survive.
                connection.FullParametersData = connection.FullParametersData;
                page = connection.Options.Geophysics.Single().Pages.Single();
                Assert.True(page.SelectOnlyRun && page.SelectOnlyPriority);
                Assert.Equal(new double?[] { 2, 2 }, new double?[] { page.RequiredRun, page.RequiredPriority });
            }
        }
    }
}
