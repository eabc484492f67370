/*
 * Adds seed data for two ControlStrip rows to an EF Core model, through an extension method on
 * ModelBuilder.
 */
using Microsoft.EntityFrameworkCore;

namespace NET6Data;

public static class ModelBuilderExtensions
{
    public static void Seed(this ModelBuilder modelBuilder)
    {
        // HasData needs explicit key values, so each row carries a fixed Guid, and the same Ids
        // give the same seeded rows each time the model is built. Description is non-nullable on
        // ControlStrip, so both rows set it to an empty string rather than leaving it null.
        modelBuilder.Entity<ControlStrip>().HasData(
            new ControlStrip
            {
                Id = Guid.Parse("04f5e479-062a-4e72-93de-d4cbb2ec5355"),
                Index = 32,
                Manufacturer = "Fuji",
                NPR = "R",
                Name = "Fuji CR-56/E-6",
                Description = string.Empty,
                Reference = 1,
                Aim = 1,
                ReversOffsets = 0,
                Hidden = 0,
                Instructions = "Enter the densities of a printer balance print using densitometer or keyboard",
                Category = "p"
            },
            new ControlStrip
            {
                Id = Guid.Parse("0713a641-606a-4109-be49-bb1a9c4b88c1"),
                Index = 4,
                Manufacturer = "Kodak",
                NPR = "P",
                Name = "Kodak paper",
                Description = string.Empty,
                Reference = 1,
                Aim = 1,
                ReversOffsets = 0,
                Hidden = 0,
                Instructions = string.Empty,
                Category = string.Empty
            });
    }
}
