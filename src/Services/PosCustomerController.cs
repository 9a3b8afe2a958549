/*
 * Reads and writes customers and their points in the local copy; each method opens its own context
 * from the factory and disposes it on return, so returned entities are no longer tracked. Lookups
 * load the points list with Include, and a missing customer or an existing contact surfaces as a
 * plain Exception with a fixed message.
 */
using Microsoft.EntityFrameworkCore;
using PointOfSale.Client.Data;
using PointOfSale.Shared.ViewModels;
using SqliteWasmHelper;

namespace PointOfSale.Client.Services;

/// <summary>
/// The offline twin of the server's customer endpoints, on the local copy.
/// </summary>
public class PosCustomerController(ISqliteWasmDbContextFactory<POSDbContext> dbContextFactory)
{
    /// <summary>The customer whose phone or loyalty barcode is the given text.</summary>
    public async Task<PosCustomerView> Customer(string information)
    {
        await using var dbContext = await dbContextFactory.CreateDbContextAsync();
        return await dbContext.PosCustomers.Include(c => c.PosCustomersPts)
            .FirstOrDefaultAsync(c => c.Contact == information || c.Barcode == information)
            ?? throw new Exception("Customer Not Found");
    }

    public async Task<PosCustomerView> AddCustomerPoints(PosCustomerPtsView points)
    {
        await using var dbContext = await dbContextFactory.CreateDbContextAsync();
        var customer = await dbContext.PosCustomers.Include(c => c.PosCustomersPts).FirstOrDefaultAsync(c => c.Id == points.PosCustomersId)
            ?? throw new Exception("Customer Not Found");
        // Zeroing Id makes EF treat the row as new and let SQLite assign the key; adding it to the
        // tracked customer's list sets PosCustomersId on save.
        points.Id = 0;
        customer.PosCustomersPts.Add(points);
        await dbContext.SaveChangesAsync();
        return customer;
    }

    public async Task<PosCustomerView> AddCustomer(PosCustomerView customer)
    {
        await using var dbContext = await dbContextFactory.CreateDbContextAsync();
        // Only Contact is checked for an existing customer.
        if (await dbContext.PosCustomers.AnyAsync(c => c.Contact == customer.Contact))
            throw new Exception("Customer Already Exists");
        customer.Id = 0;
        await dbContext.PosCustomers.AddAsync(customer);
        await dbContext.SaveChangesAsync();
        return customer;
    }

    public async Task<PosCustomerView> UpdateCustomerDetails(PosCustomerView customer)
    {
        await using var dbContext = await dbContextFactory.CreateDbContextAsync();
        var saved = await dbContext.PosCustomers.Include(c => c.PosCustomersPts).FirstOrDefaultAsync(c => c.Id == customer.Id)
            ?? throw new Exception("Customer Not Found");
        // Only name, contact and barcode are copied onto the saved row; points and any other
        // values in the argument are ignored.
        saved.Name = customer.Name;
        saved.Contact = customer.Contact;
        saved.Barcode = customer.Barcode;
        await dbContext.SaveChangesAsync();
        return saved;
    }
}
