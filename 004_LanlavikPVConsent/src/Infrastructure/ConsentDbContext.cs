using Lanlavik.PV.Shared.Domains;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace Lanlavik.PV.Consent.Infrastructure;

/// <summary>
/// EF Core model of the consent entities (schema PV). Contracts, their details and action codes,
/// the action referential and partners are seen only in the domain of the caller (the DomainId
/// claim): a caller without that claim sees none of them. Consents carry their domain in every
/// query the services make, and domain ownerships are shared by all domains.
/// </summary>
public class ConsentDbContext(DbContextOptions<ConsentDbContext> options, IDomainProvider domainProvider) : DbContext(options)
{
    private readonly int? _domainId = domainProvider.GetDomainId() is { IsSuccess: true } domainId ? domainId.Value : null;

    /// <summary>The caller's domain, given to every row this context creates.</summary>
    public int DomainId => _domainId ?? throw new InvalidOperationException("The caller has no DomainId claim.");

    public DbSet<ConsentEntity> Consents => Set<ConsentEntity>();
    public DbSet<ContractEntity> Contracts => Set<ContractEntity>();
    public DbSet<ContractDetailEntity> ContractDetails => Set<ContractDetailEntity>();
    public DbSet<ContractDetailActionEntity> ContractDetailActions => Set<ContractDetailActionEntity>();
    public DbSet<ActionEntity> Actions => Set<ActionEntity>();
    public DbSet<PartnerEntity> Partners => Set<PartnerEntity>();
    public DbSet<PartnerDomainComplementEmailAddressEntity> PartnerEmailAddresses => Set<PartnerDomainComplementEmailAddressEntity>();
    public DbSet<PartnerDomainOwnershipEntity> PartnerDomainOwnerships => Set<PartnerDomainOwnershipEntity>();

    /// <summary>
    /// Dates are stored as UTC instants: a local date is converted, a date without kind is taken as
    /// UTC (contract dates come from the request without a UTC check).
    /// </summary>
    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
    {
        configurationBuilder.Properties<DateTime>().HaveConversion<UtcDateTimeConverter>();
        configurationBuilder.Properties<DateTime?>().HaveConversion<UtcDateTimeConverter>();
    }

    public sealed class UtcDateTimeConverter() : ValueConverter<DateTime, DateTime>(
        value => value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : DateTime.SpecifyKind(value, DateTimeKind.Utc),
        value => DateTime.SpecifyKind(value, DateTimeKind.Utc));

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.HasDefaultSchema("PV");

        modelBuilder.Entity<ConsentEntity>(e =>
        {
            e.ToTable("Consent");
            e.HasKey(c => new { c.ContractId, c.ConceptId, c.DomainId, c.ConceptInstanceId });
            e.Property(c => c.ConceptId).HasMaxLength(40);
            e.Property(c => c.ConceptInstanceId).HasMaxLength(40);
        });

        modelBuilder.Entity<ContractEntity>(e =>
        {
            e.ToTable("Contract");
            e.HasKey(c => c.Id);
            e.Property(c => c.Name).HasMaxLength(35);
            e.Property(c => c.Description).HasMaxLength(2000);
            e.HasOne(c => c.Partner).WithMany(p => p.Contracts).HasForeignKey(c => c.PartnerId);
            e.HasMany(c => c.ContractDetails).WithOne(d => d.Contract).HasForeignKey(d => d.ContractId);
            e.HasQueryFilter(c => c.DomainId == _domainId);
        });

        modelBuilder.Entity<ContractDetailEntity>(e =>
        {
            e.ToTable("ContractDetail");
            e.HasKey(d => d.Id);
            e.Property(d => d.Name).HasMaxLength(35);
            e.Property(d => d.Description).HasMaxLength(2000);
            e.Property(d => d.ConceptId).HasMaxLength(40);
            e.HasMany(d => d.ContractDetailActions).WithOne(a => a.ContractDetail).HasForeignKey(a => a.ContractDetailId);
            e.HasQueryFilter(d => d.DomainId == _domainId);
        });

        modelBuilder.Entity<ContractDetailActionEntity>(e =>
        {
            e.ToTable("ContractDetailAction");
            e.HasKey(a => new { a.ContractDetailId, a.ActionCode });
            e.HasQueryFilter(a => a.DomainId == _domainId);
        });

        modelBuilder.Entity<ActionEntity>(e =>
        {
            e.ToTable("Action");
            e.HasKey(a => new { a.Code, a.DomainId });
            e.HasQueryFilter(a => a.DomainId == _domainId);
        });

        modelBuilder.Entity<PartnerEntity>(e =>
        {
            e.ToTable("Partner");
            e.HasKey(p => p.Id);
            e.Property(p => p.Name).HasMaxLength(35);
            e.HasMany(p => p.Mailadresses).WithOne(m => m.Partner).HasForeignKey(m => m.PartnerId);
            e.HasMany(p => p.DomainOwnership).WithOne(o => o.Partner).HasForeignKey(o => o.PartnerId);
            e.HasQueryFilter(p => p.DomainId == _domainId);
        });

        modelBuilder.Entity<PartnerDomainComplementEmailAddressEntity>(e =>
        {
            e.ToTable("PartnerDomainComplementEmailAddress");
            e.HasKey(m => new { m.PartnerId, m.Email });
        });

        modelBuilder.Entity<PartnerDomainOwnershipEntity>(e =>
        {
            e.ToTable("PartnerDomainOwnership");
            e.HasKey(o => new { o.PartnerId, o.DomainId });
        });
    }
}
