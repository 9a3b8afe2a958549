/*
 * Maps the terminal's view models onto named SQLite tables and wires their parent-child links, so
 * EF Core can save whole aggregates such as an invoice with its lines, payments and delivery. Each
 * DbSet property calls Set<T>() on every access instead of holding a field, and the explicit
 * ToTable names fix the schema apart from the property names. Program registers a SQLite Wasm
 * context factory, and the services here open one context per operation.
 */
using Microsoft.EntityFrameworkCore;
using PointOfSale.Shared.ViewModels;
using PointOfSale.ViewModels;

namespace PointOfSale.Client.Data
{
    /// <summary>
    /// The terminal's local SQLite copy: what it needs to keep selling offline (profile, products,
    /// users, shifts, invoices) and what it must sync back.
    /// </summary>
    public class POSDbContext : DbContext
    {
        /// <summary>
        /// The options come from the factory in Program, which points SQLite at the file named by
        /// the SqliteFile setting.
        /// </summary>
        public POSDbContext(DbContextOptions<POSDbContext> options) : base(options)
        {
        }

        /// <summary>
        /// EF Core needs a key for every mapped type; types without a HasKey call below rely on the
        /// convention of a property named Id or the type name plus Id.
        /// </summary>
        public DbSet<CompanyView> Company => Set<CompanyView>();
        public DbSet<MachineView> Machines => Set<MachineView>();
        public DbSet<PosUser> PosUsers => Set<PosUser>();
        public DbSet<UserPermissions> UserPermissins => Set<UserPermissions>();
        public DbSet<OfflinePassword> OfflinePaswords => Set<OfflinePassword>();
        public DbSet<SyncLog> SyncLogs => Set<SyncLog>();

        public DbSet<Shift> Shifts => Set<Shift>();
        public DbSet<ShiftUserView> ShiftUsers => Set<ShiftUserView>();
        public DbSet<UserSessionView> UserSessions => Set<UserSessionView>();

        public DbSet<PosProfileView> PosProfile => Set<PosProfileView>();
        public DbSet<PosProfilePolicyView> PosProfilePolicies => Set<PosProfilePolicyView>();
        public DbSet<PosProfilePaymentView> PosProfilePayment => Set<PosProfilePaymentView>();
        public DbSet<PosDeliveryPolicyView> PosDeliveryProfiles => Set<PosDeliveryPolicyView>();
        public DbSet<PosProfileProductView> PosProfileProducts => Set<PosProfileProductView>();
        public DbSet<CustomerServiceDeviceView> CustomerServiceDevices => Set<CustomerServiceDeviceView>();
        public DbSet<PosOpeningBalanceByDenominationDto> OpeningBalanceDenominations => Set<PosOpeningBalanceByDenominationDto>();

        public DbSet<Currency> PosCurrencies => Set<Currency>();
        public DbSet<PosCurrencyDenomination> PosCurrencyDenominations => Set<PosCurrencyDenomination>();
        public DbSet<PaymentType> PosPaymentTypes => Set<PaymentType>();
        public DbSet<LoyaltyPgrmSettingsView> LoyaltyPgrm => Set<LoyaltyPgrmSettingsView>();
        public DbSet<PosShortcutsView> PosShortcuts => Set<PosShortcutsView>();

        public DbSet<ProductView> PosProducts => Set<ProductView>();
        public DbSet<TagVM> ProductTags => Set<TagVM>();
        public DbSet<PosCategoryView> PosCategories => Set<PosCategoryView>();

        public DbSet<PosCustomerView> PosCustomers => Set<PosCustomerView>();
        public DbSet<PosCustomerPtsView> PosCustomersPts => Set<PosCustomerPtsView>();

        public DbSet<InvoiceHeaderViewModel> Invoices => Set<InvoiceHeaderViewModel>();
        public DbSet<InvoiceDetailViewModel> InvoiceDetails => Set<InvoiceDetailViewModel>();
        public DbSet<InvoicePaymentView> InvoicePayments => Set<InvoicePaymentView>();
        public DbSet<InvoiceDeliveryDetailView> InvoiceDeliveryDetail => Set<InvoiceDeliveryDetailView>();

        public DbSet<PrinterView> Printer => Set<PrinterView>();
        public DbSet<LineView> PrinterLines => Set<LineView>();
        public DbSet<PosInvoiceDesignerView> PosInvoiceDesign => Set<PosInvoiceDesignerView>();
        public DbSet<PosInvoiceTemplate> PosInvoiceTemplates => Set<PosInvoiceTemplate>();
        public DbSet<PosInvoiceFont> PosInvoiceFonts => Set<PosInvoiceFont>();

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Table names are those of the DbSets; the raw SQL in SQlitePopulatorHelper names them.
            modelBuilder.Entity<CompanyView>().ToTable("Company");
            modelBuilder.Entity<MachineView>().ToTable("Machines");
            modelBuilder.Entity<PosUser>(e => { e.ToTable("PosUsers"); e.HasKey(u => u.UserId); });
            // A composite key of user and permission name, so a user holds each permission at most
            // once and adding the same pair twice in one context fails.
            modelBuilder.Entity<UserPermissions>(e => { e.ToTable("UserPermissins"); e.HasKey(p => new { p.UserId, p.PermName }); });
            // Keyed by user id alone, so each user has at most one stored password row.
            modelBuilder.Entity<OfflinePassword>(e => { e.ToTable("OfflinePaswords"); e.HasKey(p => p.PosUserId); });
            modelBuilder.Entity<SyncLog>().ToTable("SyncLogs");

            modelBuilder.Entity<Shift>().ToTable("Shifts");
            modelBuilder.Entity<ShiftUserView>().ToTable("ShiftUsers");
            modelBuilder.Entity<UserSessionView>().ToTable("UserSessions");

            modelBuilder.Entity<PosProfileView>(e =>
            {
                e.ToTable("PosProfile");
                // Child types carry no back-reference; WithOne() with PosProfileId ties each child
                // row to its profile, and reading the lists needs Include.
                e.HasMany(p => p.PosProfilePolicies).WithOne().HasForeignKey(c => c.PosProfileId);
                e.HasMany(p => p.PosProfilePayments).WithOne().HasForeignKey(c => c.PosProfileId);
                e.HasMany(p => p.CustomerServiceDevices).WithOne().HasForeignKey(c => c.PosProfileId);
                // One-to-one with the key on the delivery side, so EF gives PosProfileId a unique
                // index and a profile has at most one delivery policy.
                e.HasOne(p => p.PosDeliveryPolicies).WithOne().HasForeignKey<PosDeliveryPolicyView>(c => c.PosProfileId);
            });
            modelBuilder.Entity<PosProfilePolicyView>().ToTable("PosProfilePolicies");
            modelBuilder.Entity<PosProfilePaymentView>().ToTable("PosProfilePayment");
            modelBuilder.Entity<PosDeliveryPolicyView>().ToTable("PosDeliveryProfiles");
            modelBuilder.Entity<PosProfileProductView>().ToTable("PosProfileProducts");
            modelBuilder.Entity<CustomerServiceDeviceView>().ToTable("CustomerServiceDevices");
            modelBuilder.Entity<PosOpeningBalanceByDenominationDto>().ToTable("OpeningBalanceDenominations");

            modelBuilder.Entity<Currency>(e =>
            {
                e.ToTable("PosCurrencies");
                // PosCurrenciesId is a byte, matching Currency.Id.
                e.HasMany(c => c.PosCurrencyDenominations).WithOne().HasForeignKey(d => d.PosCurrenciesId);
            });
            modelBuilder.Entity<PosCurrencyDenomination>().ToTable("PosCurrencyDenominations");
            modelBuilder.Entity<PaymentType>().ToTable("PosPaymentTypes");
            modelBuilder.Entity<LoyaltyPgrmSettingsView>().ToTable("LoyaltyPgrm");
            modelBuilder.Entity<PosShortcutsView>().ToTable("PosShortcuts");

            modelBuilder.Entity<ProductView>(e =>
            {
                e.ToTable("PosProducts");
                e.HasMany(p => p.ProductTagsList).WithOne().HasForeignKey(t => t.ProductId);
            });
            modelBuilder.Entity<TagVM>().ToTable("ProductTags");
            modelBuilder.Entity<PosCategoryView>().ToTable("PosCategories");

            modelBuilder.Entity<PosCustomerView>(e =>
            {
                e.ToTable("PosCustomers");
                // PosCustomerController reaches the points history through this navigation, adding
                // rows to it and loading it with Include.
                e.HasMany(c => c.PosCustomersPts).WithOne().HasForeignKey(p => p.PosCustomersId);
            });
            modelBuilder.Entity<PosCustomerPtsView>().ToTable("PosCustomersPts");

            modelBuilder.Entity<InvoiceHeaderViewModel>(e =>
            {
                e.ToTable("Invoices");
                // All three children key on InvoiceHeaderId, so saving a new invoice with its
                // filled collections inserts the children in the same SaveChanges.
                e.HasMany(i => i.InvoiceDetails).WithOne().HasForeignKey(d => d.InvoiceHeaderId);
                e.HasMany(i => i.InvoicePayments).WithOne().HasForeignKey(p => p.InvoiceHeaderId);
                e.HasMany(i => i.InvoiceDeliveryDetail).WithOne().HasForeignKey(d => d.InvoiceHeaderId);
                // The customer link is optional, so an invoice can be saved without a customer;
                // WithMany() leaves the customer with no invoice list.
                e.HasOne(i => i.PosCustomer).WithMany().HasForeignKey(i => i.PosCustomerId).IsRequired(false);
                // The points an invoice distributed: a shadow key, since the view model has none.
                e.HasOne(i => i.PtsDistribution).WithMany().HasForeignKey("PtsDistributionId").IsRequired(false);
            });
            modelBuilder.Entity<InvoiceDetailViewModel>().ToTable("InvoiceDetails");
            modelBuilder.Entity<InvoicePaymentView>().ToTable("InvoicePayments");
            // The returned-payment view derives from the payment view but is never stored.
            modelBuilder.Ignore<InvoicereturnedpaymentView>();
            modelBuilder.Entity<InvoiceDeliveryDetailView>().ToTable("InvoiceDeliveryDetail");

            modelBuilder.Entity<PrinterView>(e =>
            {
                e.ToTable("Printer");
                // Printer lines hang off PrinterId and come with a printer only through Include.
                e.HasMany(p => p.Lines).WithOne().HasForeignKey(l => l.PrinterId);
            });
            modelBuilder.Entity<LineView>().ToTable("PrinterLines");
            modelBuilder.Entity<PosInvoiceDesignerView>().ToTable("PosInvoiceDesign");
            // Template and font set their keys explicitly, since neither class has an Id property.
            modelBuilder.Entity<PosInvoiceTemplate>(e => { e.ToTable("PosInvoiceTemplates"); e.HasKey(t => t.ReportId); });
            modelBuilder.Entity<PosInvoiceFont>(e => { e.ToTable("PosInvoiceFonts"); e.HasKey(f => f.FontId); });
        }
    }
}
