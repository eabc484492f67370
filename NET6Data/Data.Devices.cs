using DataValues;
using DataValues.Interfaces;
using DataValues.Observables;
using DataValues.Records;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Text.Json;
using System.Xml.Serialization;

namespace NET6Data
{
    /// <summary>
    /// Data access class for the NET6Data project.
    /// this class implements the IData interface and provides methods to interact with the database
    /// </summary>
    public partial class Data : IData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Data" /> class.
        /// Constructor with a configuration parameter to initialize the database context and logger. 
        /// </summary>
        /// <param name="configuration">Configuration information to configure the database</param>
        public Data(IConfiguration configuration)
        {
            Configuration = configuration;
            Database = Configuration["QCDatabase"]!;
            // The configuration holds strings, so a logger factory is found there only when one
            // was put in; otherwise nothing is logged.
            _logger = configuration.GetValue<ILoggerFactory>(nameof(ILoggerFactory))?.CreateLogger<Data>() ?? NullLogger<Data>.Instance;
        }

        static IConfiguration? Configuration { get; set; }
        static string Database { get; set; } = string.Empty;

        /// <summary>
        /// A static method to get a logger of a specific type.
        /// </summary>
        /// <typeparam name="T">The category type of the logger.</typeparam>
        /// <returns>The created logger instance.</returns>
        /// <exception cref="InvalidOperationException">
        /// Configuration is null. Logger could not be created.
        /// </exception>
        /// <remarks>
        /// This method retrieves a logger instance by using the provided configuration
        /// to access the logging factory and create a logger of the specified type.   
        /// </remarks>
        public static ILogger<T>? GetLogger<T>()
        {
            if (Configuration == null)
            {
                throw new InvalidOperationException("Configuration is null. Logger could not be created.");
            }

            var factory = Configuration.GetValue<ILoggerFactory>(nameof(ILoggerFactory));

            return factory?.CreateLogger<T>();
        }

        /// <summary>
        /// Logger instance for logging information, warnings, and errors.
        /// It is initialized in the constructor to log activities related to the Data class.
        /// This logger is used throughout the Data class to record informational messages, warnings, and error details.
        /// </summary> 
        private readonly ILogger<IData> _logger;

        /// <summary>
        /// Retrieves a new instance of the <see cref="QCDataEntities"/> class, representing the database context.
        /// </summary>
        /// <remarks>
        /// This method is used to access the Entity Framework Core context for performing database operations.
        /// </remarks>
        /// <returns>A new instance of the <see cref="QCDataEntities"/> class.</returns>
        public static QCDataEntities GetEntity()
        {
            return new QCDataEntities(Database);
        }

        #region ILabSites implementations
        /// <summary>
        /// Adds or updates a site detail entity in the database.
        /// </summary>
        /// <remarks>This method checks if a <see cref="SiteDetail"/> entity with the specified ID already exists in the database.
        /// If a matching entity is found:
        /// <list type="alphabet">
        /// <item>If the name or key provided differs from the existing entity,
        /// the entity is updated with the new values, and its <see cref="SiteDetail.DateTime"/> is set to the current date and time.</item> 
        /// <item>
        /// if the values are the same, no update is made.</item>
        /// </list>
        /// If a matching entity is not found:
        /// <list type="alphabet">
        /// <item>If the <paramref name="key"/> and <paramref name="name"/> are not empty, 
        /// a new <see cref="SiteDetail"/> entity is created and added to the database.</item>
        /// <item>If the <paramref name="key"/> or <paramref name="name"/> is empty, 
        /// the upsert is aborted to prevent creating an entity with missing required fields.</item>  
        /// </list>
        /// <code>
        /// After the entity is saved to the database, the method returns the ID of the site detail.
        /// If the save operation fails, the method logs the error and returns <c>null</c>.
        /// </code>
        /// </remarks>
        /// <param name="siteId">The unique identifier of the site detail. If not provided, a new GUID is generated.</param>
        /// <param name="key">The key associated with the site detail.</param>
        /// <param name="name">The name of the site detail.</param>
        /// <returns>
        /// The unique identifier of the site detail's ID, or null if the key or name is empty.
        /// </returns> 
        public async Task<Guid?> AddOrUpdateSiteDetailAsync(Guid siteId, string key, string name)
        {
            // An empty id is taken as a request for a new site, so a fresh Guid is generated and
            // the lookup below can never match an existing row.
            if (Guid.Empty == siteId)
                siteId = Guid.NewGuid();

            await using var context = GetEntity();
            try
            {
                var isnew = false;

                var site = await context.SiteDetails.FirstOrDefaultAsync(p => p.Id == siteId);
                if (site is null)
                {
                    site = new SiteDetail();
                    site.Id = siteId;
                    isnew = true;
                }

                // isnew forces the update branch even when name and key happen to equal the
                // defaults of a new SiteDetail, so a new row is never skipped by the equality
                // test.
                if (site.Name != name || site.Key != key || isnew)
                {
                    // name or key does not match, so we need to update the site detail
                    if (name == string.Empty || key == string.Empty)
                    {
                        // If the name or key is empty, we cannot proceed with the update,
                        // because name and key are required fields in the database.
                        return null;
                    }
                    // DateTime is refreshed only when name or key actually changed; an identical
                    // call returns early without touching the row or saving.
                    site.DateTime = DateTime.Now;
                    site.Key = key;
                    site.Name = name;

                    if (isnew)
                        context.SiteDetails.Add(site);
                }
                else
                    return siteId;


                // A failed save returns null rather than the id, so callers can tell a persisted
                // site from one that only existed in memory.
                if (await SaveEntityAsync(context, nameof(AddOrUpdateSiteDetailAsync)))
                    return site.Id;
                else
                    return null;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error adding or updating site detail");

                return null;
            }
        }


        /// <summary>
        /// Adds or updates lab details in the database.
        /// </summary>
        /// <remarks>This method checks if the specified lab detail already exists in the database.
        /// If it exists, the lab details are updated with the provided information.
        /// Otherwise, a new lab detail entity is created and added to the database.
        /// After the update or creation, the method saves the changes to the database and returns the ID of the lab detail.
        /// If an error occurs during the process, the method logs the error and returns <c>null</c>.
        /// Exceptions:
        /// - Logs any exceptions that occur during the operation and returns <c>null</c>.
        /// </remarks>
        /// <param name="siteId">The unique identifier of the site associated with the lab.</param>
        /// <param name="id">The unique identifier of the lab detail to be added or updated.</param>
        /// <param name="labId">The unique identifier of the lab.</param>
        /// <param name="labName">The name of the lab.</param>
        /// <param name="contactName">The name of the contact person for the lab.</param>
        /// <param name="email">The email address of the contact person for the lab.</param>
        /// <param name="labAddress">The address of the lab.</param>
        /// <returns>The unique identifier of the updated or newly created lab detail, or <c>null</c> if the operation fails.</returns>
        public async Task<Guid?> AddUpdateLabdetailsAsync(Guid siteId, Guid id, string labId, string labName, string contactName, string email, string labAddress)
        {
            _logger.LogInformation("Adding or updating lab details with ID: {LabId},  lab name: {LabName}, contact name: {ContactName}, email: {Email}", labId, labName, contactName, email);
            await using var context = GetEntity();
            try
            {
                // The site must already exist; this check runs before the lab lookup, so an
                // unknown or empty siteId returns null and no lab row is created.
                if (null == await context.SiteDetails.FirstOrDefaultAsync(p => p.Id == siteId)) // Check if the site detail exists
                    return null;

                var lab = await context.LabDetails.FirstOrDefaultAsync(p => p.Id == id);
                if (lab is null)
                {
                    // LabId and DateTime are set only when the row is created; an update keeps the
                    // original LabId and creation time.
                    lab = new LabDetail();
                    lab.LabId = labId;
                    lab.DateTime = DateTime.Now;
                    lab.Id = id;
                    context.LabDetails.Add(lab);
                }

                lab.LabName = labName;
                // The else branch is only reachable if an empty site id passed the existence check
                // above, that is, only if a site row with Guid.Empty as its id exists.
                if (siteId != Guid.Empty)
                    lab.SiteDetailId = siteId;
                else
                    lab.SiteDetailId = null;
                lab.ContactName = contactName;
                lab.Email = email;
                lab.LabAddress = labAddress;
                // DateSent is cleared on every add or update, so an edited lab is treated as not
                // yet sent.
                lab.DateSent = null;


                if (await SaveEntityAsync(context, nameof(AddUpdateLabdetailsAsync)))
                    return lab.Id;
                else
                    return null;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error adding or updating lab details");

                return null;
            }
        }

        /// <summary>
        /// Retrieves the lab details associated with a specific control strip result.
        /// </summary>
        /// <remarks>This method queries the database to retrieve lab details linked to a specific control strip result.
        /// If the result is null or an error occurs during the operation, an empty <see cref="LabData"/> object is returned.</remarks>
        /// <param name="resultid">The unique identifier of the control strip result. Cannot be <see cref="Guid.Empty"/>.</param>
        /// <param name="siteId">The unique identifier of the site. Cannot be <see cref="Guid.Empty"/>.</param>
        /// <returns>A <see cref="Task{LabData}"/> representing the asynchronous operation. The result contains the lab details
        /// associated with the specified control strip result, or an empty <see cref="LabData"/> object if no matching record is
        /// found.</returns>
        public async Task<LabData> GetResultLabDetailsAsync(Guid? siteId, Guid resultid)
        {
            await using var context = GetEntity();
            var lab = new LabData(); // this will hold the lab details
            try
            {
                // The command is built on the context's own connection, so that connection has to
                // be opened through the facade before the reader runs.
                await using var cmd = context.Database.GetDbConnection().CreateCommand();
                // this sql statement joins the lab details to the control strip results on the LabDetailID column
                cmd.CommandText = @$"SELECT LabData.* FROM LabData INNER JOIN [ControlStripResult] ON [LabData].[pkid] = [ControlStripResult].[LabDetailId] WHERE (((siteDetailId = :p0)) AND ((ControlStripResult.[Id])= :p1));";

                DatabaseFacade facade = new(context);
                facade.OpenConnection();

                // SQLite accepts ':' as a named parameter prefix, so ":p0" binds to the :p0
                // placeholder in the text above.
                cmd.Parameters.Add(new Microsoft.Data.Sqlite.SqliteParameter(":p0", siteId)); // parameter 0 is the site ID
                cmd.Parameters.Add(new Microsoft.Data.Sqlite.SqliteParameter(":p1", resultid)); // parameter 1 is the control strip resultID

                var r = await cmd.ExecuteReaderAsync();

                // If several rows match, each one overwrites the fields, so the last row read
                // wins; no rows leaves the empty LabData returned below.
                while (await r.ReadAsync())  // while there is a record to read
                {
                    lab.Id = r.GetGuid(r.GetOrdinal("Id")); // record Guid
                    lab.SiteId = r.GetGuid(r.GetOrdinal("SiteId"));
                    lab.LabId = r.GetString(r.GetOrdinal("LabId")); // key to the record

                    lab.LabName = r.IsDBNull(r.GetOrdinal("LabName")) ? string.Empty : r.GetString(r.GetOrdinal("LabName")); // may have null values
                    lab.LabAddress = r.IsDBNull(r.GetOrdinal("LabAddress")) ? string.Empty : r.GetString(r.GetOrdinal("LabAddress"));
                    lab.Contact = r.IsDBNull(r.GetOrdinal("Contact")) ? string.Empty : r.GetString(r.GetOrdinal("Contact"));
                    lab.Email = r.IsDBNull(r.GetOrdinal("Email")) ? string.Empty : r.GetString(r.GetOrdinal("Email"));


                    lab.DateTime = r.GetDateTime(r.GetOrdinal("DateTime"));
                    lab.DateSent = r.IsDBNull(r.GetOrdinal("DateSent")) ? (DateTime?)null : r.GetDateTime(r.GetOrdinal("DateSent"));
                }

                // Any exception skips CloseConnection; the connection is then released only when
                // the context is disposed.
                facade.CloseConnection();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error getting lab details");
            }

            // Errors are logged and swallowed, so callers cannot tell a failure from a result with
            // no lab.
            return lab;
        }

        /// <summary>
        /// Retrieves the site and lab details associated with a specific control strip result.
        /// </summary>
        /// <remarks>This method queries the database to retrieve the details of the site and lab 
        /// associated with the specified control strip result. If no matching records are found, or if an error 
        /// occurs during the operation, the method returns a <see cref="SiteLabData"/> object with default or empty
        /// values.</remarks>
        /// <param name="siteId">The unique identifier of the site. Cannot be <see cref="Guid.Empty"/>.</param>
        /// <param name="resultid">The unique identifier of the control strip result. Cannot be <see cref="Guid.Empty"/>.</param>
        /// <returns>A <see cref="SiteLabData"/> object containing the site and lab details, or <see langword="null"/> if no
        /// matching data is found.</returns>
        public async Task<SiteLabData?> GetResultSiteLabDetailsAsync(Guid siteId, Guid resultid)
        {
            await using var context = GetEntity();

            var lab = new SiteLabData(); // this will hold the site and lab details
            try
            {
                await using var cmd = context.Database.GetDbConnection().CreateCommand();
                // this sql statement joins the site and lab details to the control strip results on the LabDetailID 
                cmd.CommandText = @$"    
                                        SELECT 
                                            [ControlStrip].[Id]   AS ControlStripId,
                                            [LabDetail].[Id]      AS LabDetailId,
                                            [SiteDetail].[Id]     AS SiteDetailId,
                                            [LabDetail].[LabId]   AS LabId,
                                            [LabDetail].[LabName] AS LabName,
                                            [SiteDetail].[Key]    AS SiteKey,
                                            [Operator]            AS Operator,
                                            [Device].[Name]       AS DeviceName,
                                            [Device].[Key]        AS DeviceKey,
                                            [Device].[Manufacturer] AS Manufacturer 
                                        FROM 
                                            [ControlStripResult]
                                            INNER JOIN [ControlStrip] ON ControlStripResult.[ControlStripId] = [ControlStrip].[Id]
                                            INNER JOIN [SiteDetail]   ON [ControlStrip].[SiteDetailId] = [SiteDetail].[Id]
                                            LEFT JOIN [LabDetail]     ON [ControlStrip].[LabDetailId] = [LabDetail].[Id]
                                            INNER JOIN [Device]        ON [ControlStrip].[DeviceId] = [Device].[Id]
                                        WHERE 
                                            (SiteDetail.[Id] = @siteId AND ControlStripResult.[Id] = @resultId );";

                cmd.Parameters.Add(new Microsoft.Data.Sqlite.SqliteParameter("@siteId", siteId)); // parameter 0 is the site ID

                cmd.Parameters.Add(new Microsoft.Data.Sqlite.SqliteParameter("@resultId", resultid)); // parameter 1 is the control strip resultID

                DatabaseFacade facade = new(context);
                facade.OpenConnection();

                var r = await cmd.ExecuteReaderAsync();

                while (await r.ReadAsync())  // while there is a record to read
                {
                    lab.ControlStripId = r.GetGuid(r.GetOrdinal("ControlStripId")); // record Guid
                    // With the LEFT JOIN, LabDetailId and LabId can be NULL; they are then left
                    // empty.
                    lab.LabDetailId = r.IsDBNull(r.GetOrdinal("LabDetailId")) ? Guid.Empty : r.GetGuid(r.GetOrdinal("LabDetailId")); // record Guid

                    lab.SiteDetailId = r.GetGuid(r.GetOrdinal("SiteDetailId")); // record Guid

                    lab.LabId = r.IsDBNull(r.GetOrdinal("LabId")) ? string.Empty : r.GetString(r.GetOrdinal("LabId")); // key to the record
                    lab.LabName = r.IsDBNull(r.GetOrdinal("LabName")) ? string.Empty : r.GetString(r.GetOrdinal("LabName")); // may have null values

                    lab.Key = r.IsDBNull(r.GetOrdinal("SiteKey")) ? string.Empty : r.GetString(r.GetOrdinal("SiteKey"));
                    lab.Operator = r.IsDBNull(r.GetOrdinal("Operator")) ? string.Empty : r.GetString(r.GetOrdinal("Operator"));

                    // These casts assume non-null device columns; a NULL would throw and the
                    // method would return null.
                    lab.DeviceName = (string)r["DeviceName"];
                    lab.DeviceKey = (string)r["DeviceKey"];

                    lab.Manufacturer = (string)r["Manufacturer"];

                }

                facade.CloseConnection();

                // When no row matches, the empty SiteLabData is returned rather than null; null
                // means an exception occurred.
                return lab;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error getting site and lab details");

                return null;
            }
        }
        #endregion

        #region ControlStripVariants, AdjustmentSource, RefreenceOffsets, RefStrips implementations

        public async Task<List<ControlStripVariant>> GetControlStripVariantsAsync(Guid siteId, Guid deviceId)
        {
            await using var context = GetEntity();

            // Only deviceId filters the query; siteId is accepted but not used, and variants come
            // back oldest first.
            var result = await context.ControlStripVariants.Where(p => p.DeviceId == deviceId)
                .OrderBy(o => o.DateTime)
                .ToListAsync();

            return result;
        }

        #region Adjustment sources
        public async Task<string> GetAdjustmentSourceNameAsync(Guid adjustId)
        {
            await using var context = GetEntity();

            var result = await context.AdjustmentSources.FirstOrDefaultAsync(p => p.Id == adjustId);

            // An unknown adjustment id yields an empty string rather than null.
            if (result is not null)
                return result.Name;
            else
                return string.Empty;
        }

        public async Task<string[]> GetAdjustmentSourceListAsync(Guid siteId, Guid deviceId, Guid variantId)
        {
            await using var context = GetEntity();

            // siteId and deviceId are not part of the filter; only variantId selects the sources,
            // sorted by name.
            var result = await context.AdjustmentSources.Where(p => p.ControlStripVariantId == variantId).OrderBy(o => o.Name).Select(p => p.Name).ToArrayAsync();

            return result;
        }

        /// <summary>
        /// This overload always completes with an empty array, whatever the variant id.
        /// </summary>
        public Task<string[]> GetAdjustmentSourceListAsync(Guid variantId)
        {
            _logger.LogInformation("Getting adjustment source list for Variant ID: {VariantId}", variantId);

            var result = new List<string>();

            try
            {
                return Task.FromResult(result.ToArray());
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error getting adjustment source list");
                return Task.FromResult(Array.Empty<string>());
            }
        }

        public async Task<AdjustmentSource?> GetAdjustmentSourceByIdAsync(Guid siteId, Guid deviceId, Guid variantId, Guid id)
        {
            await using var context = GetEntity();

            var result = await context.AdjustmentSources.FirstOrDefaultAsync(p => p.ControlStripVariantId == variantId && p.Id == id);

            return result;
        }

        public async Task<string[]> GetAdjustmentSourcesForVariantAsync(Guid variantId)
        {
            await using var context = GetEntity();

            var result = await context.AdjustmentSources.Where(p => p.ControlStripVariantId == variantId).OrderBy(o => o.Name).Select(p => p.Name).ToArrayAsync();

            return result;
        }
        #endregion

        public async Task<List<RefOffsetsSource>?> GetReferenceOffsetsSourcesAsync(Guid siteId, Guid deviceId)
        {
            await using var context = GetEntity();

            // deviceId is compared against ControlStripVariantId, so callers must pass a variant
            // id in this parameter for rows to match.
            var result = await context.RefOffsetsSources.Where(p => p.ControlStripVariantId == deviceId)
                .OrderBy(o => o.Name)
                .ToListAsync();

            return result;
        }

        public async Task<List<RefStripsSource>?> GetReferenceStripsSourcesAsync(Guid siteId, Guid deviceId)
        {
            await using var context = GetEntity();

            // Same as above: the deviceId argument is matched against ControlStripVariantId.
            var result = await context.RefStripsSources.Where(p => p.ControlStripVariantId == deviceId)
                .OrderBy(o => o.Name)
                .ToListAsync();

            return result;
        }

        #endregion

        #region Device Settings implementations
        /// <summary>
        /// Imports device settings from a local file in the specified format.
        /// </summary>
        /// <remarks>This method imports device settings files from a local storage location as defined by the operating system.</remarks>

        public async Task ImportDeviceSettingsAsync(Guid siteId)
        {
            // The folder is created when absent so the search below returns an empty list instead
            // of throwing.
            var deviceFolder = Helpers.GetDeviceSettingsCacheFolder();   // Get the device settings folder path

            if (!Directory.Exists(deviceFolder))   // Ensure the device settings folder exists
                Directory.CreateDirectory(deviceFolder);


            // AllDirectories includes subfolders; GetFiles already restricts to *.xml, so the
            // extension check below only filters names the pattern matched loosely.
            var files = Directory.GetFiles(deviceFolder, "*.xml", SearchOption.AllDirectories); // Get all XML files in the device folder

            foreach (var file in files)
            {
                if (string.IsNullOrEmpty(file))
                    continue; // Skip empty file names

                if (!File.Exists(file)) // Check if the file exists
                {
                    _logger.LogWarning($"Device settings file not found: {file}");
                    continue; // Skip to the next file
                }

                if (Path.GetExtension(file).ToLower() != ".xml") // Check if the file is an XML file
                    continue; // Skip non-XML files


                var deviceSettings = new DeviceSettings();
                XmlSerializer serializer = new XmlSerializer(typeof(DeviceSettings));

                // Open the document.
                try
                {
                    // Each file is read and deserialized inside the try, so a malformed or locked
                    // file is logged and skipped without stopping the import; the using closes it.
                    using var fs = new FileStream(file, FileMode.Open);
                    deviceSettings = (DeviceSettings)(serializer.Deserialize(fs)!);
                    //
                    // close the file stream
                    fs.Close();
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Error opening file: {FileName}", file);
                    continue; // Skip this file and move to the next one
                }


                // check for reference strip-based result
                if (deviceSettings?.RefStripsSources is not null && deviceSettings.RefStripsSources.Count > 0) // 
                {
                    await AddOrUpdateDeviceSettingsRefStripsAsync(siteId, deviceSettings);
                    continue; // Skip to the next file if this is a reference strip-based result
                }
                // check for reference-offsets-based result
                else if (deviceSettings?.RefOffsetsSources is not null && deviceSettings.RefOffsetsSources.Count > 0) // 
                {
                    await AddOrUpdateDeviceSettingsRefOffsetsAsync(siteId, deviceSettings);
                    continue; // Skip to the next file if this is a reference offsets-based result
                }
                // if it is not a device settings file exit
                else if (deviceSettings.SourceDeviceSettings == null)
                {
                    _logger.LogError($"Null deviceSettings while processing file {file}");
                    continue;
                }

                // If we reach here, the file holds device settings without reference strips or
                // offsets sources, so the device itself is added or updated.
                await AddOrUpdateDeviceSettingsAsync(siteId, deviceSettings);
            }
        }

        /// <summary>
        /// Adds or updates device settings for a specific site asynchronously.
        /// </summary>
        /// <param name="siteId">The unique identifier of the site where the device settings will be applied.</param>
        /// <param name="deviceSettings">The device settings to be added or updated.</param>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
        public async Task AddOrUpdateDeviceSettingsAsync(Guid siteId, DeviceSettings deviceSettings)
        {
            // A null settings object is logged and ignored so the import loop can continue with
            // other files.
            if (deviceSettings == null)
            {
                _logger.LogError("Device settings cannot be null.");
                return;
            }

            _logger.LogInformation("Adding or updating device settings for site Id: {SiteId}", siteId);
            // result records whether anything differs from the stored device; the save below only
            // runs when it is true.
            var result = false; // Initialize result to false, indicating no changes were made

            await using var context = GetEntity();

            // The device is matched by the settings' Id, so the same file imported twice updates
            // rather than duplicates the device.
            var device = await context.Devices.FirstOrDefaultAsync(p => p.Id == deviceSettings.Id);

            if (device is null)
            {
                device = new Device()
                {
                    Id = (Guid)deviceSettings.Id,
                    SiteDetailId = siteId,
                    Name = deviceSettings.DeviceName,
                    Key = deviceSettings.DeviceKey,
                    Manufacturer = deviceSettings.Manufacturer,
                    SourceDeviceConfig = deviceSettings.SourceDeviceSettings,
                };

                foreach (var adjustmentSource in deviceSettings.AdjustmentSources!)
                {
                    // As for an existing device, a source is attached to the variant of its
                    // ControlStripType; a new Device has no variants yet, so the source is added
                    // by a later import, once that variant exists.
                    device.ControlStripVariants?.FirstOrDefault(p => p.Type == adjustmentSource.ControlStripType)?.AdjustmentSources.Add(new AdjustmentSource
                    {
                        Id = adjustmentSource.Id,
                        Name = adjustmentSource.Name,
                        DateTime = deviceSettings.DateTime!,
                        SourceFactors = adjustmentSource.SourceFactor!,
                        SourceNistReference = adjustmentSource.SourceNistReference!,
                        Adjustments = JsonSerializer.Serialize(adjustmentSource.AdjustmentSettingsValues)
                    });
                }

                context.Devices.Add(device);

                result = true; // indicate that a change has been made
            }
            else
            {
                // Each field is compared before assignment so result is set only by a real
                // difference.
                if (device.Name != deviceSettings!.DeviceName)
                {
                    device.Name = deviceSettings.DeviceName!;
                    result = true; // indicate that a change has been made
                }
                if (device.Manufacturer != deviceSettings!.Manufacturer)
                {
                    device.Manufacturer = deviceSettings.Manufacturer!;
                    result = true; // indicate that a change has been made
                }
                if (device.Key != deviceSettings!.DeviceKey)
                {
                    device.Key = deviceSettings.DeviceKey!;
                    result = true; // indicate that a change has been made
                }
                if (device.SourceDeviceConfig != deviceSettings!.SourceDeviceSettings)
                {
                    device.SourceDeviceConfig = deviceSettings.SourceDeviceSettings!;
                    result = true; // indicate that a change has been made
                }

                // check the ControlStripVariants 
                foreach (var adjustmentSource in deviceSettings.AdjustmentSources!)
                {
                    // Adjustment sources are matched to a variant by ControlStripType; sources
                    // with no matching variant are skipped silently.
                    var Variant = device.ControlStripVariants!.FirstOrDefault(p => p.Type == adjustmentSource.ControlStripType);
                    
                    if (Variant is null)
                        continue;
                    
                    // Check if the adjustment source already exists in the variant
                    var existingAdjustment = Variant.AdjustmentSources!
                        .FirstOrDefault(a => a.Id == adjustmentSource.Id);

                    // An added or updated adjustment source is a change too, so it sets result.
                    result = true;
                    if (existingAdjustment is null)
                    {
                        existingAdjustment = new AdjustmentSource
                        {
                            Id = (Guid)adjustmentSource.Id,
                            Name = adjustmentSource.Name,
                            DateTime = deviceSettings.DateTime!,
                            SourceFactors = adjustmentSource.SourceFactor!,
                            SourceNistReference = adjustmentSource.SourceNistReference!,
                            Adjustments = JsonSerializer.Serialize(adjustmentSource.AdjustmentSettingsValues)
                        };
                        Variant.AdjustmentSources!.Add(existingAdjustment);
                    }
                    else
                    {
                        // Update the existing adjustment source
                        existingAdjustment.Name = adjustmentSource.Name;
                        existingAdjustment.DateTime = deviceSettings.DateTime!;
                        existingAdjustment.SourceFactors = adjustmentSource.SourceFactor!;
                        existingAdjustment.SourceNistReference = adjustmentSource.SourceNistReference!;
                        existingAdjustment.Adjustments = JsonSerializer.Serialize(adjustmentSource.AdjustmentSettingsValues);
                    }
                }


            }


            // The save outcome is discarded; the log entry reflects only that a change was
            // detected.
            if (result)
            {
                // save the device only if changes have been detected
                await SaveEntityAsync(context, "AddOrUpdateDeviceSettingsAsync"); // device setting updated regardless of the result from SaveEntityAsync because
                                                                                  // it's only whether the data is new or updated that determines the result.
                _logger.LogInformation("Device settings added or updated for site Id: {SiteId}", siteId);
            }
        }
        #endregion

        #region ControlStrip/Result Implementation

        /// <summary>
        /// Retrieves a list of control strip records based on search criteria.
        /// </summary>
        /// <param name="searchCriteria">An instance of <see cref="ControlStripSearchCriteria"/> containing the search parameters.</param>
        /// <returns>A <see cref="Task{List}"/> representing the asynchronous operation. The task result contains a list of <see cref="ControlStrip"/> objects that match the search criteria.</returns>
        public async Task<List<ControlStrip>> GetControlStripsAsync(ControlStripSearchCriteria searchCriteria)
        {
            await using var _context = GetEntity();

            // FromSql turns each interpolated value into a parameter, so the criteria are bound
            // rather than concatenated into the SQL.
            FormattableString query = $@"SELECT * FROM ControlStrip 
WHERE SiteDetailId = {searchCriteria.SiteId}
AND LabDetailId = {searchCriteria.LabId}
AND (DeviceId = {searchCriteria.DeviceId})
AND (ControlStripVariantId = {searchCriteria.VariantId})
AND (CultureDate >= {searchCriteria.CultureStart} AND cultureDate <= {searchCriteria.CultureEnd})
ORDER BY CultureDate DESC;";

            return await _context.ControlStrips.FromSql(query).ToListAsync();
        }


        /// <summary>
        /// Retrieves control strip data for the specified strip index.
        /// </summary>
        /// <remarks>The returned list may be empty if no control strip data exists for the given strip
        /// index. This method does not throw an exception if <paramref name="CSIndex"/> does not match any records.</remarks>
        /// <param name="CSIndex">The unique identifier of the control strip to retrieve data for.</param>
        /// <returns>A list of <see cref="ControlStripResult"/> objects representing the control strip data for the specified index.
        /// Returns an empty list if no records are found.</returns>
        public async Task<List<ControlStripResult>> GetControlStripDataAsync(Guid? CSIndex)
        {
            if (CSIndex is null)
                return [];

            await using var _context = GetEntity();

            // A null index returns an empty list above, so the cast here is always on a value.
            return await _context.ControlStripResults.Where(p => p.ControlStripId == (Guid)CSIndex)
                                                     .ToListAsync();
        }


        /// <summary>
        /// Retrieves control results for a specified result ID.
        /// </summary>
        /// <remarks>This method queries the database to retrieve all control results associated with the
        /// specified result ID. The results are ordered by index in ascending order.</remarks>
        /// <param name="resultId">The unique identifier of the result for which control results are to be retrieved.</param>
        /// <returns>A list of <see cref="ControlResult"/> objects associated with the specified result ID. Returns an empty list if
        /// no matching records are found.</returns>
        public async Task<List<ControlResult>> GetControlResultsAsync(Guid resultId)
        {
            await using var _context = GetEntity();

            // Ordering by Index keeps the results in step order.
            return await _context.ControlResults.Where(p => p.ControlStripResultId == resultId)
                                                .OrderBy(p => p.Index)
                                                .ToListAsync();
        }

        /// <summary>
        /// Adds or updates control results in the database.
        /// </summary>
        /// <remarks>This method checks if the specified control result already exists in the database. If
        /// it exists, the existing record is updated with the provided values; otherwise, a new record is added.  The
        /// operation is asynchronous and ensures that changes are persisted to the database.</remarks>
        /// <param name="id">The unique identifier of the control result. If the value is <see langword="null"/>, a new record is
        /// created.</param>
        /// <param name="siteId">The unique identifier of the site associated with the control result.</param>
        /// <param name="ResultId">The unique identifier of the parent result to which the control result belongs.</param>
        /// <param name="ResultIndex">The index of the control result within the parent result.</param>
        /// <param name="density">The density value associated with the control result.</param>
        /// <param name="error">The error value associated with the control result.</param>
        /// <param name="densitySetting">The density setting applied to the control result.</param>
        /// <param name="correction">The correction value applied to the control result.</param>
        /// <returns>The unique identifier of the added or updated control result. Returns <see langword="null"/> if the parent result
        /// does not exist in the database.</returns>
        public async Task<Guid?> AddOrUpdateControlResultsAsync(Guid? id, Guid? siteId, Guid ResultId, short ResultIndex, short density, short error, short densitySetting, short correction)
        {
            await using var _context = GetEntity();
            // A null id means a new record; the generated Guid can never match the lookup below.
            if (id is null)
                id = Guid.NewGuid();

            var result = await _context.ControlResults.FirstOrDefaultAsync(p => p.Id == id);
            if (null == result)
            {
                // The parent result is checked only on insert; an update trusts the ResultId it is
                // given.
                if (await _context.ControlStripResults.FirstOrDefaultAsync(p => p.Id == ResultId) == null)
                { // if no parent exists, return null
                    return null;
                }
                result = new ControlResult()
                {
                    Id = (Guid)id,
                    SiteDetailId = siteId,
                    ControlStripResultId = ResultId,
                    Index = ResultIndex,
                    Density = density,
                    Error = error,
                    DensitySetting = densitySetting,
                    Correction = correction
                };
                _context.ControlResults.Add(result);
            }
            else
            {
                result.SiteDetailId = siteId;
                result.ControlStripResultId = ResultId;
                result.Index = ResultIndex;
                result.Density = density;
                result.Error = error;
                result.DensitySetting = densitySetting;
                result.Correction = correction;
            }
            // A failed save returns null rather than the id.
            return await SaveEntityAsync(_context, nameof(AddOrUpdateControlResultsAsync)) ? result?.Id : null; // save the changes to the database
        }

        /// <summary>
        /// Adds or updates a control strip in the database.
        /// </summary>
        /// <remarks>This method checks if the specified control strip exists in the database.  If it does
        /// not exist, a new control strip entity is created and added to the database. If it exists, the relevant
        /// properties  are updated.  After the operation, the database is saved to persist the changes.</remarks>
        /// <param name="id">The unique identifier of the control strip. If <see langword="null"/>, a new control strip is created with a
        /// generated identifier.</param>
        /// <param name="siteId">The identifier of the site associated with the control strip. Can be <see langword="null"/>.</param>
        /// <param name="labId">The identifier of the laboratory associated with the control strip. Can be <see langword="null"/>.</param>
        /// <param name="deviceId">The identifier of the device used for processing the control strip. Can be <see langword="null"/>.</param>
        /// <param name="Operator">The name or identifier of the operator handling the control strip. Can be <see langword="null"/>.</param>
        /// <param name="sourceFilename">The original filename of the control strip data. Can be <see langword="null"/>.</param>
        /// <param name="Manufacturer">The manufacturer of the device used for processing the control strip. Can be <see langword="null"/>.</param>
        /// <param name="Comment">A comment or note associated with the control strip. Can be <see langword="null"/>.</param>
        /// <param name="cultureDate">The date and time when the control strip was cultured. Can be <see langword="null"/> if not applicable.</param>
        /// <param name="sourceFile">The raw byte content of the source file associated with the control strip. Can be <see langword="null"/>.</param>
        /// <returns>The unique identifier of the added or updated control strip, or <see langword="null"/> if the operation fails.</returns>
        /// <exception cref="InvalidOperationException">Thrown if the context is not properly initialized.</exception>
        public async Task<Guid?> AddOrUpdateControlStripAsync(Guid? id, Guid? siteId, Guid? labId, Guid? deviceId,
                                                  string? Operator, string? sourceFilename, string? Manufacturer,
                                                  string? Comment, DateTime? cultureDate, byte[]? sourceFile)
        {
            if (id is null)
                id = Guid.NewGuid();

            await using var _context = GetEntity();

            // Strips are matched by id, else by culture date and device; a second strip for the
            // same device and date overwrites the first, and the passed id is then ignored.
            var test = await _context.ControlStrips.FirstOrDefaultAsync(p => p.Id == id)
                ?? await _context.ControlStrips.Where(p => p.CultureDate == cultureDate && p.DeviceId == deviceId).FirstOrDefaultAsync();

            if (test is null)
            {
                test = new ControlStrip()
                {
                    Id = (Guid)id!,
                    CultureDate = cultureDate,
                    SiteDetailId = siteId,
                    LabDetailId = labId,
                    DeviceId = deviceId,
                    Operator = Operator ?? string.Empty,
                    SourceFilename = sourceFilename ?? string.Empty,
                    Manufacturer = Manufacturer ?? string.Empty,
                    Comment = Comment ?? string.Empty,
                    SourceFile = sourceFile ??= Array.Empty<byte>(),
                    DateTime = DateTime.Now,
                };
                _context.ControlStrips.Add(test);
            }
            else
            {
                test.CultureDate = cultureDate;
                test.SiteDetailId = siteId;
                test.LabDetailId = labId;
                test.DeviceId = deviceId;
                test.Operator = Operator ?? string.Empty;
                test.SourceFilename = sourceFilename ?? string.Empty;
                test.Manufacturer = Manufacturer ?? string.Empty;
                test.Comment = Comment ?? string.Empty;
                test.SourceFile = sourceFile ??= Array.Empty<byte>();
                test.DateTime = DateTime.Now;
            }

            // The strip id is returned only when the save succeeded.
            return await SaveEntityAsync(_context, nameof(AddOrUpdateControlStripAsync)) ? test.Id : null;  // save the changes to the database
        }

        /// <summary>
        /// Adds or updates a control strip result in the database asynchronously.
        /// </summary>
        /// <remarks>This method checks if a control strip result with the specified ID already exists in
        /// the database. If it exists, the result is updated with the provided values. Otherwise, a new control strip
        /// result is created and added to the database.</remarks>
        /// <param name="id">The unique identifier of the control strip result. If <see langword="null"/>, a new identifier is generated.</param>
        /// <param name="siteId">The unique identifier of the site associated with the control strip result.</param>
        /// <param name="csId">The unique identifier of the control strip associated with the result.</param>
        /// <param name="resultType">The result type: density, standard error, or standard deviation.</param>
        /// <param name="temperature">The ambient temperature at the time of the test. May be null if the sensor is unavailable.</param>
        /// <param name="humidity">The ambient humidity at the time of the test. May be null if the sensor is unavailable.</param>
        /// <returns>The unique identifier of the control strip result that was added or updated.</returns>
        /// <exception cref="ArgumentNullException">Thrown if any required parameter is null.</exception>
        public async Task<Guid?> AddOrUpdateControlStripResultAsync(Guid? id, Guid? siteId, Guid csId, int resultType, double? temperature, double? humidity)
        {
            if (id is null)
                id = Guid.NewGuid();

            await using var _context = GetEntity();

            // A strip holds at most one result per result type; the lookup uses the strip and
            // type, not the id, so the given id is used only for a new row.
            var result = await _context.ControlStripResults.FirstOrDefaultAsync(p => p.ControlStripId == csId && p.ResultType == resultType);
            if (result is null)
            {
                result = new ControlStripResult()
                {
                    Id = (Guid)id,
                    ResultType = resultType,
                    SiteDetailId = siteId,
                    ControlStripId = csId,
                    Temperature = temperature ?? 20.0, // default to 20 if null
                    Humidity = humidity ?? 50.0 // default to 50 if null
                };
                _context.ControlStripResults.Add(result);
            }
            else
            {
                result.ResultType = resultType;
                result.SiteDetailId = siteId;
                result.ControlStripId = csId;
                result.Temperature = temperature ?? 20.0; // default to 20 if null
                result.Humidity = humidity ?? 50.0; // default to 50 if null
            }

            // save the changes to the database; a failed save returns null
            return await SaveEntityAsync(_context, nameof(AddOrUpdateControlStripResultAsync)) ? result.Id : null;
        }

        /// <summary>
        /// Deletes a control strip and its associated results from the database.
        /// </summary>
        /// <remarks>This method removes all control results linked to the specified control strip,
        /// followed by the control strip itself. If no matching control strip is found, the method completes without
        /// making changes.</remarks>
        /// <param name="CSIndex">The unique identifier of the control strip to delete.</param>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
        /// <exception cref="InvalidOperationException">Thrown if the database context is not properly configured.</exception>
        /// <exception cref="DbUpdateException">Thrown if an error occurs while saving changes to the database.</exception>
        public async Task DeleteControlStripAsync(Guid CSIndex)
        {
            await using var _context = GetEntity();

            var row = await _context.ControlStrips.FirstOrDefaultAsync(p => p.Id == CSIndex);

            if (row is not null)
            {
                // The control results of the strip's results, then those results, are deleted
                // before the strip; ExecuteDeleteAsync runs immediately in the database without
                // SaveChanges.
                await _context.ControlResults.Where(p => _context.ControlStripResults.Any(r => r.Id == p.ControlStripResultId && r.ControlStripId == CSIndex)).ExecuteDeleteAsync();
                await _context.ControlStripResults.Where(p => p.ControlStripId == CSIndex).ExecuteDeleteAsync();

                await _context.ControlStrips.Where(p => p.Id == CSIndex).ExecuteDeleteAsync();
            }

            return;
        }
        #endregion

        #region ControlStripResult implementation

        public async Task<SiteDetail?> GetSiteDetailAsync(Guid? siteId)
        {
            // A null site id returns null without opening a context.
            if (siteId is null)
                return null;
            await using var context = GetEntity();
            return await context.SiteDetails.FirstOrDefaultAsync(p => p.Id == siteId);
        }

        public async Task<Device?> GetDeviceAsync(Guid csIndex)
        {
            await using var context = GetEntity();
            return await context.Devices.FirstOrDefaultAsync(p => p.Id == csIndex);
        }

        public async Task<LabData?> GetLabDetailAsync(Guid? labId)
        {
            if (labId is null)
                return null;

            await using var context = GetEntity();

            return await context.LabDetails.FirstOrDefaultAsync(p => p.Id == labId);
        }
        #endregion
        #region Control Strip Variants implementation
        public async Task<ControlStripVariant?> GetControlStripVariantAsync(Guid deviceId, Guid? variantId)
        {
            await using var context = GetEntity();
            return await context.ControlStripVariants.Where(p => p.DeviceId == deviceId && p.Id == variantId).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Asynchronously retrieves or creates a control strip variant for the specified device and control strip index.
        /// </summary>
        /// <remarks>This method attempts to retrieve a control strip variant based on the provided  <paramref name="deviceId"/> and <paramref name="csIndex"/>. If no matching variant is found, a new variant is created with.
        /// default values and saved to the database.</remarks>
        /// <param name="deviceId">The unique identifier of the device associated with the control strip variant. Cannot be <see
        /// langword="null"/>.</param>
        /// <param name="csIndex">The unique identifier of the control strip index. Cannot be <see langword="null"/>.</param>
        /// <returns>A <see cref="ControlStripVariant"/> object representing the retrieved or newly created control strip variant,
        /// or <see langword="null"/> if an error occurs.</returns>
        public async Task<ControlStripVariant> GetControlStripVariantAsync(Guid deviceId, Guid csIndex)
        {
            await using var context = GetEntity();
            // The variant is looked up by strip only; the extra comparisons below add a new
            // variant when the found one belongs to another device.
            var variant = context.ControlStripVariants.Where(p => p.ControlStripId == csIndex).FirstOrDefault();

            if (variant is null || variant.DeviceId != deviceId || variant.ControlStripId != csIndex)
            {
                // Create a new control strip variant if it doesn't exist
                variant = new ControlStripVariant
                {
                    Id = Guid.NewGuid(),
                    DeviceId = deviceId,
                    ControlStripId = csIndex,
                    DateTime = DateTime.Now,
                    Name = "Unnamed Variant", // Default name for the new variant,
                    Type = "CT",
                    ReferenceType = "ReferenceValues",
                    Standard = "ISO5-3 2017"
                };

                context.ControlStripVariants.Add(variant);
                // A new variant is saved immediately so its id can be used by the caller; the save
                // result is not checked.
                await SaveEntityAsync(context, nameof(GetControlStripVariantAsync));
            }

            return variant;
        }


        public async Task<AdjustmentSource?> GetAdjustmentSourceAsync(Guid variantId)
        {
            await using var context = GetEntity();

            return await context.AdjustmentSources.Where(p => p.ControlStripVariantId == variantId).FirstOrDefaultAsync();
        }


        public async Task<RefStripsSource?> GetReferenceStripsAsync(Guid variantId)
        {
            await using var context = GetEntity();

            return await context.RefStripsSources.Where(p => p.ControlStripVariantId == variantId).FirstOrDefaultAsync();
        }

        public async Task<RefOffsetsSource?> GetReferenceOffsetsAsync(Guid variantId)
        {
            await using var context = GetEntity();

            return await context.RefOffsetsSources.Where(p => p.ControlStripVariantId == variantId).FirstOrDefaultAsync();
        }

        public async Task<bool> SaveControlStripVariantAsync(ControlStripVariant variant)
        {
            await using var context = GetEntity();

            // Check if the variant already exists in the database
            var existingVariant = await context.ControlStripVariants
                .FirstOrDefaultAsync(v => v.Id == variant.Id);

            // An unknown id inserts the passed object as is, including its navigation properties.
            if (existingVariant is null)
            {
                // If it doesn't exist, add the new variant
                context.ControlStripVariants.Add(variant);
            }
            else
            {
                // If it exists, update the existing variant
                existingVariant.Name = variant.Name;
                existingVariant.Type = variant.Type;
                existingVariant.ReferenceType = variant.ReferenceType;
                existingVariant.DateTime = DateTime.Now;
                existingVariant.Standard = variant.Standard;
                // Update other relationships if necessary, typically you have the name of the adjustment source
                existingVariant.AdjustmentSource = await context.AdjustmentSources
                    .FirstOrDefaultAsync(a => a.Name == variant.AdjustmentSource!.Name);

                // Update other relationships if necessary, you will normally only have the name of the reference source
                switch (variant.ReferenceType)
                {
                    case "ReferenceOffsets":
                        existingVariant.RefOffsetsSource = variant.RefOffsetsSource;
                        break;
                    case "ReferenceStrips":
                        existingVariant.RefStripsSource = variant.RefStripsSource;
                        break;
                    // the type that new variants are given: neither source applies
                    case "ReferenceValues":
                        break;
                    default:
                        throw new InvalidOperationException("Variant must have either a reference strips source or an adjustment source.");

                }
            }
            // Save the changes to the database
            return await SaveEntityAsync(context, nameof(SaveControlStripVariantAsync));

        }

        /// <summary>
        /// Always completes with false; no variant is removed.
        /// </summary>
        public Task<bool> DeleteControlStripVariantAsync(ControlStripVariant variant)
        {
            return Task.FromResult(false);
        }
        #endregion

        #region Interpolation Data Implementation

        /// <summary>
        /// Represents parameters required for interpolation, encapsulating metadata, options, and data sources
        /// such as time and values.
        /// </summary>
        /// <remarks>This struct is typically used in interpolation methods or processes where
        /// configuration and input data must be passed together for computation or configuration purposes.</remarks>
        /// <param name="Metadata">Metadata associated with the interpolation process, such as identification or descriptive details.</param>
        /// <param name="Options">Specific configuration options that control the behavior of the interpolation method.</param>
        /// <param name="Time">An array containing time values to be used during the interpolation process.</param>
        /// <param name="Values">An array of values corresponding to the time values or other data sources for interpolation.</param>
        public record struct InterpolationParameters(string Metadata, string Options, double[] Time, double[] Values);

        public async Task UpdateInterpolationObjectsAsync()
        {
            await using var context = GetEntity();

            // Fetch datasets grouped by function type
            var datasets = await context.OptimumTrends
                .GroupBy(o => o.FunctionType)
                .Select(g => new
                {
                    FunctionType = g.Key,
                    Options = g.First().Options,
                    Time = g.Select(o => (double)o.Step).ToArray(),
                    Values = g.Select(o => (double)o.Value).ToArray()
                })
                .ToListAsync();

            // Update ST interpolation object
            var stDataset = datasets.FirstOrDefault(d => d.FunctionType == "ST");
            // A missing ST or SE dataset leaves that interpolator's data unchanged.
            if (stDataset != null)
            {
                stInterpolator_Server.Interpolate.SetData(stDataset.Options, stDataset.Time, stDataset.Values);
            }

            // Update SE interpolation object
            var seDataset = datasets.FirstOrDefault(d => d.FunctionType == "SE");
            if (seDataset != null)
            {
                seInterpolator_Server.Interpolate.SetData(seDataset.Options, seDataset.Time, seDataset.Values);
            }

            // Handle unexpected function types
            var unexpectedDatasets = datasets.Where(d => d.FunctionType != "ST" && d.FunctionType != "SE");
            // Any other function type throws after ST and SE have already been updated, so those
            // updates are kept.
            foreach (var dataset in unexpectedDatasets)
            {
                throw new InvalidOperationException($"Unexpected function type: {dataset.FunctionType}");
            }
        }


        /// <summary>
        /// Asynchronously retrieves interpolation parameters for a specified function type.
        /// </summary>
        /// <remarks>This method queries the database to retrieve parameters for the specified function
        /// type, including metadata and numerical arrays used for interpolation. If no data is found, the returned
        /// parameters will have empty metadata and empty arrays for <see cref="InterpolationParameters.Time"/> and
        /// <see cref="InterpolationParameters.Values"/>.</remarks>
        /// <param name="functionType">The function type for which to retrieve interpolation parameters. Cannot be <see langword="null"/> or empty.</param>
        /// <returns>An <see cref="InterpolationParameters"/> object containing metadata, numerical time values, and corresponding
        /// numeric values for the specified function type.</returns>
        public async Task<InterpolationParameters> GetInterpolationParameterAsync(string functionType)
        {
            await using var context = GetEntity();
            try
            {
                // Rows are sorted by Step so Time is ascending and each Values entry lines up with
                // its Time entry.
                var result = await context.OptimumTrends
                    .Where(p => p.FunctionType == functionType)
                    .OrderBy(o => o.Step)
                    .Select(p => new
                    {
                        p.Options,
                        time = p.Step,
                        values = p.Value
                    })
                    .ToArrayAsync();

                // No rows gives empty metadata and empty arrays rather than null, the same shape
                // as the error path below.
                if (result.Length == 0)
                    return new InterpolationParameters(string.Empty, string.Empty, Array.Empty<double>(), Array.Empty<double>());

                

                // Combine metadata from the first result
                var metadata = result[0].Options ?? string.Empty; // Use the first result for metadata

                // Map the results to double arrays
                var doubleTimeArray = result.Select(p => (double)p.time).ToArray();
                var doubleValuesArray = result.Select(p => (double)p.values).ToArray();

                return new InterpolationParameters(metadata, metadata, doubleTimeArray, doubleValuesArray);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error getting interpolation parameters for function type {FunctionType}", functionType);
                return new InterpolationParameters(string.Empty, string.Empty, Array.Empty<double>(), Array.Empty<double>());
            }
        }

        #endregion
    }

}
