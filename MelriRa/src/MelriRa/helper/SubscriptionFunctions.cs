/*
 * Data holders for subscription lookups and updates, with no behavior of their own.
 * GetSubscriptionResult wraps one Subscription and GetSubscriptionByPurchaseIDResult wraps a list,
 * each beside a result message. A Subscription owns its Items, and each Item owns
 * SubscriptionPurchaseItem links that pair a purchase line with a subscription interval number.
 * UpdateSubscriptionResult stands apart, holding a transaction status, a continue URL and price
 * figures.
 */
using System;
using System.Collections.Generic;
using System.Web;
using _Objects;
using MySql.Data.MySqlClient;
using MelriRa;
using SelvaLix.APIs;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Parameters;

namespace MelriRa.helper
{
    public class GetSubscriptionResult
    {
        public Subscription Subscription { get; set; }
        public string ResultMessage { get; set; }
    }

    public class GetSubscriptionByPurchaseIDResult
    {
        public List<Subscription> Subscriptions { get; set; }
        public string ResultMessage { get; set; }
    }

    public class Subscription
    {
        public int Id { get; set; }
        /// <summary>
        /// Status is kept as a raw int; no meanings for its values are defined here.
        /// </summary>
        public int Subscriptionstatus { get; set; }
        public DateTime NextBillingDate { get; set; }
        public DateTime NextBillingDateReminder { get; set; }
        public int GracePeriodDays { get; set; }
        public int StartIntervalDayCount { get; set; }
        public int StartIntervalMonthCount { get; set; }
        /// <summary>
        /// The start interval and the recurring interval each keep separate day and month counts
        /// rather than one combined span.
        /// </summary>
        public int IntervalDayCount { get; set; }
        public int IntervalMonthCount { get; set; }
        public int CustomerId { get; set; }
        public string CustomerReferenceId { get; set; }
        public string CustomerCurrencyId { get; set; }
        public string CustomerReferenceNo { get; set; }
        public int LastIntervalNo { get; set; }
        public DateTime StartDate { get; set; }
        /// <summary>
        /// EndDate is typed object, unlike the DateTime StartDate, so a reader has to test what it
        /// holds before casting; the same applies to RecurrenceCount, DeactivationDate, PromotionId
        /// and Item's EndDate.
        /// </summary>
        public object EndDate { get; set; }
        public List<Item> Items { get; set; }
    }

    public class Item
    {
        public int SubscriptionId { get; set; }
        public int RunningNo { get; set; }
        public int Quantity { get; set; }
        public int ProductId { get; set; }
        public string ProductName { get; set; }
        public string ProductNameExtension { get; set; }
        public object RecurrenceCount { get; set; }
        public int Status { get; set; }
        public object DeactivationDate { get; set; }
        public DateTime StartDate { get; set; }
        public object EndDate { get; set; }
        public int LastIntervalNo { get; set; }
        public bool IsCurrent { get; set; }
        public int Version { get; set; }
        public string Couponcode { get; set; }
        public object PromotionId { get; set; }
        public List<SubscriptionPurchaseItem> SubscriptionPurchaseItems { get; set; }
    }

    public class SubscriptionPurchaseItem
    {
        public int PurchaseId { get; set; }
        public int PurchaseItemRunningNo { get; set; }
        /// <summary>
        /// Each entry identifies a purchase line by PurchaseId plus PurchaseItemRunningNo and pairs
        /// it with SubscriptionIntervalNo; nothing here enforces uniqueness of those pairs.
        /// </summary>
        public int SubscriptionIntervalNo { get; set; }
    }

    public class UpdateSubscriptionResult
    {
        public String TransactionStatus { get; set; }
        public String ContinueUrl { get; set; }
        /// <summary>
        /// Prices come in two sets, alignment and next billing, each split into gross, VAT and net
        /// as doubles, with PriceCurrencyId held alongside as a separate string.
        /// </summary>
        public Double AlignmentCustomerGrossPrice { get; set; }
        public Double AlignmentCustomerVatPrice { get; set; }
        public Double AlignmentCustomerNetPrice { get; set; }
        public Double NextBillingCustomerGrossPrice { get; set; }
        public Double NextBillingCustomerVatPrice { get; set; }
        public Double NextBillingCustomerNetPrice { get; set; }
        public string PriceCurrencyId { get; set; }
        public string ResultMessage { get; set; }
    }
}
