// Stand-in for the back-office server, written for this project.
// The customer endpoints the client calls (src/Services/PosCustomerService.cs); the rules mirror the
// offline twin src/Services/PosCustomerController.cs.
using PointOfSale.Shared.ViewModels;
using static PosServer.Invoicing;

namespace PosServer;

public static class CustomerEndpoints
{
    public static void Map(WebApplication app)
    {
        // The customer whose phone or loyalty barcode is the given text, or 204.
        app.MapGet("api/PosCustomer/Customer/{information}", (string information, HttpContext c, Store s) =>
        {
            c.Caller();
            lock (s.Gate)
                return Reply(Copy(s.Seed.Customers.FirstOrDefault(x => x.Contact == information || x.Barcode == information)));
        });

        // A points movement; the invoice it names (InvoiceHeaderGuid) keeps it as its distribution.
        app.MapPost("api/PosCustomer/AddCustomerPoints", (PosCustomerPtsView points, HttpContext c, Store s) =>
        {
            c.Caller();
            lock (s.Gate)
            {
                var customer = s.Seed.Customers.FirstOrDefault(x => x.Id == points.PosCustomersId) ?? throw new Refusal("Customer Not Found");
                points.Id = s.Seed.Customers.SelectMany(x => x.PosCustomersPts).Select(p => p.Id).DefaultIfEmpty().Max() + 1;
                customer.PosCustomersPts.Add(points);
                var invoice = s.InvoiceByGuid(string.IsNullOrEmpty(points.InvoiceHeaderGuid) ? null : points.InvoiceHeaderGuid);
                if (invoice != null) invoice.PtsDistribution = points;
                return Copy(customer);
            }
        });

        app.MapPost("api/PosCustomer/AddCustomer", (PosCustomerView customer, HttpContext c, Store s) =>
        {
            c.Caller();
            lock (s.Gate)
            {
                if (s.Seed.Customers.Any(x => x.Contact == customer.Contact)) throw new Refusal("Customer Already Exists");
                customer.Id = s.Seed.Customers.Select(x => x.Id).DefaultIfEmpty().Max() + 1;
                customer.PosCustomersPts ??= new();
                foreach (var p in customer.PosCustomersPts) p.PosCustomersId = customer.Id;
                s.Seed.Customers.Add(customer);
                return Copy(customer);
            }
        });

        app.MapPost("api/PosCustomer/UpdateCustomerDetails", (PosCustomerView customer, HttpContext c, Store s) =>
        {
            c.Caller();
            lock (s.Gate)
            {
                var saved = s.Seed.Customers.FirstOrDefault(x => x.Id == customer.Id) ?? throw new Refusal("Customer Not Found");
                saved.Name = customer.Name;
                saved.Contact = customer.Contact;
                saved.Barcode = customer.Barcode;
                return Copy(saved);
            }
        });
    }

    /// <summary>A copy of a customer and its points to send (null stays null).</summary>
    public static PosCustomerView Copy(PosCustomerView customer) => customer == null ? null : new PosCustomerView
    {
        Id = customer.Id,
        Name = customer.Name,
        Barcode = customer.Barcode,
        Contact = customer.Contact,
        PosCustomersPts = customer.PosCustomersPts.ToList(),
    };
}
