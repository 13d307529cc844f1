/*
 * Plain data holders for a product price lookup, with no behavior of their own:
 * GetProductPriceResponse carries a list of Product entries beside a result message. Each Product
 * has an Id and a list of ProductPrice entries, whose single and total amounts are each split into
 * gross, net and VAT.
 */
using MelriRa;
using System.Collections.Generic;
using System.Web;
using _Objects;
using MySql.Data.MySqlClient;
using SelvaLix.APIs;
using SelvaLix.Domain.Parameters;
using SelvaLix.Domain.Entities;

namespace MelriRa.helper
{
    public class ProductPrice
    {
        public string CurrencyId { get; set; }
        public int Quantity { get; set; }
        public double SinglePriceGross { get; set; }
        public double SinglePriceNet { get; set; }
        public double SinglePriceVat { get; set; }
        public double TotalPriceGross { get; set; }
        public double TotalPriceNet { get; set; }
        public double TotalPriceVat { get; set; }
    }

    public class Product
    {
        public int Id { get; set; }
        public IList<ProductPrice> ProductPrices { get; set; }
    }
    public class GetProductPriceResponse
    {
        public IList<Product> Products { get; set; }
        public string ResultMessage { get; set; }
    }
}
