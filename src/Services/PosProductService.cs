/*
 * Looks up products, categories and the default service item for the point-of-sale client. For
 * each call it chooses between the server API and a local SQLite database held in the browser.
 * GetDefaultService and GetProduct ask the connectivity helper first and go to the server when
 * online, otherwise to the local queries; the paging, similar-product, count and category methods
 * only read the local database. Every local query opens its own context from the factory and
 * disposes it when the method ends, so results are materialized with ToListAsync,
 * FirstOrDefaultAsync or CountAsync before returning. Category filtering expands a chosen category
 * into itself plus all its descendants before products are queried.
 */
using Blazored.LocalStorage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Claims;
using Microsoft.AspNetCore.Components.Authorization;
using System.Threading.Tasks;
using PointOfSale.Client.Helpers;
using PointOfSale.Shared.ViewModels;
using PointOfSale.Client.Enums;
using PointOfSale.client.Extensions;
using PointOfSale.Client.Data;
using Microsoft.EntityFrameworkCore;
using PointOfSale;
using SqliteWasmHelper;

namespace PointOfSale.Client.Services
{
    public class PosProductService
    {
        /// <summary>
        /// Creates short-lived local database contexts; each method creates and disposes its own,
        /// so no context is shared between calls.
        /// </summary>
        private readonly ISqliteWasmDbContextFactory<POSDbContext> _dbContextFactory;
        /// <summary>
        /// Used only on the online branches to call server endpoints.
        /// </summary>
        private readonly HttpClientHelper httpClientHelper;
        /// <summary>
        /// Checked at the start of each online-capable call, so one session can switch between
        /// server and local data from one call to the next.
        /// </summary>
        private readonly ConnectivityHelper _connectivityHelper;

        public PosProductService( ISqliteWasmDbContextFactory<POSDbContext> dbContextFactory, HttpClientHelper httpClientHelper,
            ConnectivityHelper connectivityHelper)
        {
            this._dbContextFactory = dbContextFactory;
            this.httpClientHelper = httpClientHelper;
            _connectivityHelper = connectivityHelper;
        }

        public async Task<ProductView> GetDefaultService()
        {
            // Online, the server picks the default service; offline, the first local product whose
            // type is Service is used.
            if (await _connectivityHelper.IsOnline())
            {
                return await httpClientHelper.Get<ProductView>("api/PosServices/DefaultService");
            }
            else
            {
                return await _getDefaultService();
            }
        }

        /// <summary>
        /// Online passes the trimmed code to the server as one path segment; offline trims it and
        /// searches barcode and stock code, with a weighed-item fallback.
        /// </summary>
        public async Task<ProductView> GetProduct(string Code)
        {
            if (await _connectivityHelper.IsOnline())
            {
                return await httpClientHelper.Get<ProductView>("api/PosProducts/" + Uri.EscapeDataString(Code.Trim()));
            }
            else
            {
                return await FindProduct(Code);
            }
        }

        private async Task<ProductView> _getDefaultService()
        {
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            ProductView? productView = null;
            // No ordering is applied, so when several Service products exist the one returned is
            // whichever row the database yields first.
            productView = await dbContext.PosProducts
                .Where(v => v.ProductTypeId == ProductTypes.Service)
                .FirstOrDefaultAsync();
            // Throws rather than returning null, so callers get an exception when no Service
            // product exists locally.
            if (productView == null)
            {
                throw new Exception("Services are not setup in the back office");
            }
            return productView;
        }

        public async Task<ProductView> FindProduct(string Code)
        {
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            // Both the input and each stored Barcode and Sku are trimmed, so padding on either
            // side still matches; for example " 4001 " matches a stored "4001 ".
            Code = Code.Trim();
            ProductView? productView = null;
            // Either field may match, and the first matching row wins, with no ordering.
            productView = await dbContext.PosProducts
                .Where(v => v.Barcode.Trim().Equals(Code) || v.Sku.Trim().Equals(Code))
                .FirstOrDefaultAsync();
            if (productView == null)
            {
                // Weighed-item fallback: a code of at least six characters that starts with '2' is
                // looked up again using its characters at positions 1 to 5, so "2123450012345"
                // retries with "12345". Shorter codes, or codes not starting with '2', go straight
                // to the not-found check.
                if (Code.Length >= 6 && Code[0] == '2')
                {
                    var scalecode = Code.Substring(1, 5);
                    productView = await dbContext.PosProducts
                        .Where(v => v.Barcode.Trim().Equals(scalecode) || v.Sku.Trim().Equals(scalecode))
                        .FirstOrDefaultAsync();
                }
            }

            // Throws when neither lookup matched, so a caller never receives null from this
            // method.
            if (productView is null)
            {
                throw new Exception("Product Was Not Found");
            }
            return productView;
        }

        public async Task<IEnumerable<PosCategoryView>> GetListOfCategories()
        {

            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();


            // Returns every category as a flat list, which GetProducts and GetSimilarProducts pass
            // to the tree expansion.
            return await dbContext.PosCategories
                .ToListAsync();

        }

        public async Task<IEnumerable<ProductView>> GetProducts(int pageNumber = 1, int categoryId = 0, int ItemsperPage = 12, string SearchString = "", bool? RequirePluProducts = false)
        {
            try
            {
                // Pagination Setup
                int pageSize = ItemsperPage;
                // Skip comes from a one-based page number: page 3 with 12 per page skips 24 rows
                // and returns rows 25 to 36.
                int skip = (pageNumber - 1) * pageSize;
                await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

                var ProductListQueryable = dbContext.PosProducts.AsQueryable();

                if (ProductListQueryable == null)
                    return new List<ProductView>();

                // Ordering by product type is set before the filters and before Skip and Take, so
                // pages are cut from the type-ordered list.
                ProductListQueryable = ProductListQueryable.OrderBy(v => v.ProductTypeId);

                // Filter products based on RequirePluProducts
                if (RequirePluProducts.HasValue && RequirePluProducts == false)
                {
                    // Products are limited to BarcodeTypeId 1 only when RequirePluProducts is
                    // explicitly false, which is the default; true or null applies no barcode
                    // filter.
                    ProductListQueryable = ProductListQueryable.Where(v => v.BarcodeTypeId == 1);
                }
                if (categoryId != 0)
                {
                    // A nonzero categoryId is expanded to the category and all its descendants, so
                    // products in subcategories are included; an unknown id yields an empty id
                    // list and therefore no products.
                    var Categories = await this.GetListOfCategories();
                    var CategoriesList = GetCategoryWithChildren(categoryId, Categories.ToList());
                    var categoryIds = CategoriesList.Select(b => b.Id).ToList();
                    ProductListQueryable = ProductListQueryable.Where(x => categoryIds.Contains(x.CategoryId));
                }

                // Apply Search String Filter
                if (!string.IsNullOrEmpty(SearchString))
                {
                    // The term and both names are upper-cased, which makes the Contains match
                    // case-insensitive.
                    SearchString = SearchString.ToUpper();
                    ProductListQueryable = ProductListQueryable.Where(x =>
                        x.ProductName.ToUpper().Contains(SearchString) ||
                        x.ProductName2.ToUpper().Contains(SearchString));
                }

                // Filtering and paging run in the database, and the list is materialized before
                // the context is disposed.
                return await ProductListQueryable
                    .Skip(skip)
                    .Take(pageSize)
                    .ToListAsync();
            }
            catch(Exception ex)
            {
                // Any failure is written to the console and turned into an empty list, so callers
                // see the same result as a page with no matches.
                Console.WriteLine(ex.Message);
                return new List<ProductView>();
            }
        }
        public async Task<ProductResult> GetSimilarProducts(
    int pageNumber = 1,
    int categoryId = 0,
    int ItemsperPage = 6,
    string SearchString = "",
    bool? RequirePluProducts = false)
        {
            try
            {
                // Without a search term there are no tags to collect, so an empty result with
                // TotalCount 0 is returned.
                if (string.IsNullOrEmpty(SearchString))
                    return new ProductResult() { Products = new List<ProductView>(), TotalCount = 0 };

               
                int pageSize = ItemsperPage;
                int skip = (pageNumber - 1) * pageSize;

                await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

                // Only products that carry tags take part, both as tag sources and as similar
                // products.
                var ProductListQueryable = dbContext.PosProducts
                    .AsQueryable().Where(v => !String.IsNullOrEmpty(v.ProductTags));

                if (ProductListQueryable == null)
                    return new ProductResult() { Products = new List<ProductView>(), TotalCount = 0 };

                ProductListQueryable = ProductListQueryable.OrderBy(v => v.ProductTypeId);

                // Filter products based on RequirePluProducts
                if (RequirePluProducts.HasValue && RequirePluProducts == false)
                {
                    ProductListQueryable = ProductListQueryable.Where(v => v.BarcodeTypeId == 1);
                }

                // Filter by category if necessary
                if (categoryId != 0)
                {
                    var Categories = await this.GetListOfCategories();
                    var CategoriesList = GetCategoryWithChildren(categoryId, Categories.ToList());
                    var categoryIds = CategoriesList.Select(b => b.Id).ToList();
                    ProductListQueryable = ProductListQueryable.Where(x => categoryIds.Contains(x.CategoryId));
                }
               
                // Captured before the name filter, so similar products are drawn from all tagged
                // products that pass the type, barcode and category filters, not only from those
                // whose names match.
                IQueryable<ProductView> similarProductsQueryable = ProductListQueryable;
                List<string?> allTagsCollection;

                if (!string.IsNullOrEmpty(SearchString))
                {
                    SearchString = SearchString.ToUpper();
                    ProductListQueryable = ProductListQueryable.Where(x =>
                        x.ProductName.ToUpper().Contains(SearchString) ||
                        x.ProductName2.ToUpper().Contains(SearchString));

                    // Tags are stored as '#'-separated strings. The tags of every name-matching
                    // product are split, de-duplicated and joined back with '#' into one string,
                    // so tags "A#B" and "B#C" give "A#B#C".
                    allTagsCollection = await ProductListQueryable.Select(v => v.ProductTags).ToListAsync();
                    var allTags = string.Join("#", allTagsCollection.Where(tags => tags != null)
                                                  .SelectMany(tags => tags.Split('#'))
                                                  .Distinct());

                    // allTags.Contains is a substring test on the joined string, so a TagName
                    // counts if it occurs anywhere in that string, including inside a longer tag.
                    // A product with at least one such tag is similar, and the name-matching
                    // products themselves also qualify because their own tags are in the string.
                    similarProductsQueryable = similarProductsQueryable.Where(v => v.ProductTagsList != null &&
                        v.ProductTagsList.Any(tag => allTags.Contains(tag.TagName)));

                }
                
                // Count total items (for similar products)
                var totalCount = await similarProductsQueryable.CountAsync();

                // TotalCount is taken from the unpaged query so the caller can work out the number
                // of pages; Skip and Take then cut out the requested page.
                List<ProductView> similarProducts = await similarProductsQueryable
                    .Skip(skip)
                    .Take(pageSize)
                    .ToListAsync();

                return new ProductResult() { Products = similarProducts, TotalCount = totalCount };
            }
            catch (Exception ex)
            {
                // Errors are logged to the console and reported as an empty result with TotalCount
                // 0.
                Console.WriteLine(ex.Message);
                return new ProductResult() { Products = new List<ProductView>(), TotalCount = 0 };
            }
        }
        public async Task<int> GetProductsCount(int categoryId = 0, string SearchString = "")
        {
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

            var ProductListQueryable = dbContext.PosProducts.AsQueryable();

            if (categoryId != 0)
            {
                // Here categoryId is compared directly, so unlike GetProducts the count covers
                // only products in that exact category and not its subcategories; the barcode
                // filter is not applied here.
                ProductListQueryable = ProductListQueryable.Where(x => x.CategoryId == categoryId);
            }
            if (!String.IsNullOrEmpty(SearchString))
            {
                SearchString = SearchString.ToUpper();
                ProductListQueryable = ProductListQueryable.Where(x => x.ProductName.ToUpper().Contains(SearchString) || x.ProductName2.ToUpper().Contains(SearchString));
            }
            return await ProductListQueryable.CountAsync();
        }

        /// <summary>
        /// Returns the category and its descendants in depth-first order: for category 5 with
        /// children 7 and 9, where 7 has child 11, the list is 5, 7, 11, 9.
        /// </summary>
        private List<PosCategoryView> GetCategoryWithChildren(int categoryId, List<PosCategoryView> CategoriesList)
        {
            List<PosCategoryView> result = new List<PosCategoryView>();

            AddCategoryAndChildren(categoryId, result, CategoriesList);

            return result;
        }

        private void AddCategoryAndChildren(int categoryId, List<PosCategoryView> result, List<PosCategoryView> CategoriesList)
        {
            var category = CategoriesList.FirstOrDefault(c => c.Id == categoryId);
            // The Contains check stops a category from being added twice, which also ends the
            // recursion if parent links form a loop.
            if (category != null && !result.Contains(category))
            {
                result.Add(category);

                // Children are found by ParentId across the whole flat list, so each level rescans
                // all categories.
                foreach (var child in CategoriesList.Where(c => c.ParentId == category.Id).ToList())
                {
                    AddCategoryAndChildren(child.Id, result, CategoriesList);
                }
            }
        }

        // to store product results to use in similar products screen.
        public class ProductResult
        {
            /// <summary>
            /// Number of matches across all pages, taken before Skip and Take.
            /// </summary>
            public int TotalCount { get; set; }
            /// <summary>
            /// Starts as an empty sequence so callers can enumerate it without a null check.
            /// </summary>
            public IEnumerable<ProductView> Products { get; set; } = Enumerable.Empty<ProductView>();
        }

    }
}
