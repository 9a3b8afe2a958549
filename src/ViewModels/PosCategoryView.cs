/*
 * Carries a category's id, its two names, and an optional level and parent id, with no behaviour
 * of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace PointOfSale.Shared.ViewModels
{
    /// <summary>A product category shown on the selling pages.</summary>
    public class PosCategoryView
    {
        public int Id { get; set; }
        public string? CategoryName { get; set; }
        public string? PosCategoryName { get; set; }
        public int? CategoryLevel { get; set; }
        public int? ParentId { get; set; }
    }
}
