/*
 * Reads the point-of-sale profile and the currency setup from the local SQLite database held in
 * the browser. Each method opens its own context from the factory and disposes it on return, so
 * related collections are loaded eagerly with Include before the entities leave the method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Blazored.LocalStorage;
using PointOfSale.Client.Helpers;
using PointOfSale.Shared.ViewModels;
using PointOfSale.Client.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Components;
using SqliteWasmHelper;
using System.Collections;

namespace PointOfSale.Client.Services
{
    public class PosProfileService
    {
        private readonly ISqliteWasmDbContextFactory<POSDbContext> _dbContextFactory;
        public PosProfileService(ISqliteWasmDbContextFactory<POSDbContext> dbContextFactory)
        {
            this._dbContextFactory = dbContextFactory;
        }
        public async Task<PosProfileView?> GetProfile()
        {
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            // The four collections are included up front because the context is disposed once the
            // method returns.
            var profileQuerable = dbContext.PosProfile
                .Include(v => v.PosProfilePolicies)
                .Include(v => v.PosDeliveryPolicies)
                .Include(v => v.PosProfilePayments)
                .Include(v => v.CustomerServiceDevices);
            // The first profile row is used, with no ordering; an empty table gives null, which is
            // returned as is.
            var pos = await profileQuerable.FirstOrDefaultAsync();
            if (pos == null)
            {
                return null;
            }
            return pos;
        }
        public async Task<IEnumerable<Currency>> GetCurrencies()
        {
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            // Each currency comes back with its denominations loaded; an empty table yields an
            // empty list.
            var currenciesQuerable = dbContext.PosCurrencies.Include(v => v.PosCurrencyDenominations);
            return await currenciesQuerable.ToListAsync();
        }

    }
}
