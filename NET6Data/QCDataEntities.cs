/*
 * An EF Core context over a SQLite file whose path is passed to the constructor. The first context
 * created for a given path in the process calls EnsureCreated, which builds the schema from the
 * entity classes, their column attributes and conventions. Later contexts for the same path skip
 * that step. Each DbSet exposes one table.
 */
using Microsoft.EntityFrameworkCore;

namespace NET6Data;

public class QCDataEntities : DbContext
{
    private readonly string _dataFile;
    /// <summary>
    /// This list is static, so every instance shares it. Paths are compared as exact strings, so
    /// two spellings of one file each run EnsureCreated once, and the second run only checks that
    /// the database exists.
    /// </summary>
    private static readonly List<string> _dataFiles = new();

    public QCDataEntities(string dataFile)
    {
        // This must be assigned before Database is touched, because that first access runs
        // OnConfiguring, which reads _dataFile.
        _dataFile = dataFile;

        if (!_dataFiles.Contains(_dataFile))
        {
            // This creates the schema only when the database does not exist yet. It leaves an
            // existing file unchanged. The path is recorded only once that has worked.
            Database.EnsureCreated();
            _dataFiles.Add(_dataFile);
        }
    }

    protected override void OnConfiguring(DbContextOptionsBuilder options)
        => options.UseSqlite($"Data Source={_dataFile}");

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
    }

    public DbSet<AdjustmentFactor> AdjustmentFactors { get; set; }
    public DbSet<AdjustmentSource> AdjustmentSources { get; set; }
    public DbSet<Aim> Aims { get; set; }
    public DbSet<AimsSource> AimsSources { get; set; }
    public DbSet<Calculation> Calculations { get; set; }
    public DbSet<ControlStripInput> ControlStripInputs { get; set; }
    public DbSet<ControlStripLimit> ControlStripLimits { get; set; }
    public DbSet<ControlStripResult> ControlStripResults { get; set; }
    public DbSet<ControlStrip> ControlStrips { get; set; }
    public DbSet<ControlStripStep> ControlStripSteps { get; set; }
    public DbSet<ControlStripVariant> ControlStripVariants { get; set; }
    public DbSet<DbVersion> DbVersions { get; set; }
    public DbSet<Densitometer> Densitometers { get; set; }
    public DbSet<Equipment> Equipments { get; set; }
    public DbSet<LabDetail> LabDetails { get; set; }
    public DbSet<LabGroup> LabGroups { get; set; }
    public DbSet<Process> Processes { get; set; }
    public DbSet<ProcessName> ProcessNames { get; set; }
    public DbSet<ReferenceOffset> ReferenceOffsets { get; set; }
    public DbSet<ReferenceStrip> ReferenceStrips { get; set; }
    public DbSet<RefOffsetsSource> RefOffsetsSources { get; set; }
    public DbSet<RefStripsSource> RefStripsSources { get; set; }
    public DbSet<Result> Results { get; set; }
    public DbSet<ResultsSource> ResultsSources { get; set; }
    public DbSet<Setting> Settings { get; set; }
    public DbSet<SiteDetail> SiteDetails { get; set; }
}
