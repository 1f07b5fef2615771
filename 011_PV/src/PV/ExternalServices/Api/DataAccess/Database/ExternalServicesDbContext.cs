using Lanlavik.PV.ExternalServices;
using Microsoft.EntityFrameworkCore;

namespace PV.ExternalServices.Api.DataAccess.Database;

/// <summary>
/// The external services' own tables: the consent strategies and the farm attachments the consent
/// filters are built from.
/// </summary>
public class ExternalServicesDbContext(DbContextOptions<ExternalServicesDbContext> options) : DbContext(options)
{
    /// <summary>
    /// Name of the connection string in settings.
    /// </summary>
    public const string ConnectionStringName = "ExternalServices";

    public DbSet<ConsentStrategyEntity> ConsentStrategies => Set<ConsentStrategyEntity>();

    public DbSet<FarmAttachmentEntity> FarmAttachments => Set<FarmAttachmentEntity>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<ConsentStrategyEntity>(entity =>
        {
            entity.ToTable("ConsentStrategy");
            entity.HasKey(e => new { e.APIsedConceptId, e.APIActionId, e.FilteringConceptId, e.ConsentConceptId });
            entity.HasData(ConsentStrategyRows.All);
        });

        modelBuilder.Entity<FarmAttachmentEntity>(entity =>
        {
            entity.ToTable("FarmAttachment");
            entity.HasKey(e => e.FarmId);
            entity.HasIndex(e => e.DomainId);
        });
    }
}
