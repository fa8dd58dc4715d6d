/*
 * Keeps an account's balances as a dictionary from currency to FinanceDataUnit, with a timestamp
 * and profile alongside. Readers get null or 0 for a currency that has no entry. Writers create
 * the entry on demand through GetFinanceUnitNewIfNotExists, then either add to or overwrite its
 * free or frozen amount.
 */
namespace BrivaNex.MarketEngines.Model
{
    using System;
    using System.Collections.Generic;

    public class AccountInfo : Dictionary<CurrencyType, FinanceDataUnit>
    {
        #region 属性
        private DateTime lastUpdatedDate;
        public DateTime LastUpdatedDate
        {
            get { return this.lastUpdatedDate; }
            set { this.lastUpdatedDate = value; }
        }

        private Profile profile;
        public Profile Profile
        {
            get { return this.profile; }
            set { this.profile = value; }
        }
        #endregion

        #region 构造函数
        public AccountInfo()
        {
            // LastUpdatedDate starts one day past DateTime.MinValue until a caller assigns it.
            this.lastUpdatedDate = DateTime.MinValue.AddDays(1);
            this.profile = new Profile();
        }
        #endregion

        #region 账户金额操作
        public FinanceDataUnit GetFinanceUnit(CurrencyType currency)
        {
            if (this.ContainsKey(currency))
            {
                // Returns the stored instance, so changes to it show up in this dictionary.
                return this[currency];
            }

            return null;
        }

        public void AddFinanceUnit(CurrencyType currency, FinanceDataUnit financeUnit)
        {
            // Indexer assignment replaces an existing unit instead of throwing as Dictionary.Add
            // would on a duplicate key.
            this[currency] = financeUnit;
        }

        public double GetFreeAmount(CurrencyType currency)
        {
            if (ContainsKey(currency))
            {
                return this[currency].FreeAmount;
            }
            // A currency with no entry reads as zero rather than throwing KeyNotFoundException.
            return 0;
        }

        public double GetFrozenAmount(CurrencyType currency)
        {
            if (ContainsKey(currency))
            {
                return this[currency].FrozenAmount;
            }
            return 0;
        }

        /// <summary>
        /// 取FinanceDataUnit实例，如果没有就重新创建
        /// </summary>
        /// <param name="currency"></param>
        /// <returns></returns>
        private FinanceDataUnit GetFinanceUnitNewIfNotExists(CurrencyType currency)
        {
            FinanceDataUnit financeDataUnit = null;

            if (ContainsKey(currency))
            {
                financeDataUnit = this[currency];
            }
            else
            {
                // A new unit holds only its currency and zero amounts; Add cannot collide here
                // because ContainsKey just returned false.
                financeDataUnit = new FinanceDataUnit() { Currency = currency };
                this.Add(currency, financeDataUnit);
            }

            return financeDataUnit;
        }

        public void AddFreeAmount(CurrencyType currency, double amount)
        {
            var financeDataUnit = this.GetFinanceUnitNewIfNotExists(currency);

            // Accumulates: two AddFreeAmount calls of 0.5 on an empty account leave FreeAmount at
            // 1.0.
            financeDataUnit.FreeAmount += amount;
        }

        public void AddFrozenAmount(CurrencyType currency, double amount)
        {
            var financeDataUnit = this.GetFinanceUnitNewIfNotExists(currency);

            financeDataUnit.FrozenAmount += amount;
        }

        public void SetFreeAmount(CurrencyType currency, double amount)
        {
            var financeDataUnit = this.GetFinanceUnitNewIfNotExists(currency);

            // Overwrites: a second SetFreeAmount with 0.2 after 0.5 leaves 0.2.
            financeDataUnit.FreeAmount = amount;
        }

        public void SetFrozenAmount(CurrencyType currency, double amount)
        {
            var financeDataUnit = this.GetFinanceUnitNewIfNotExists(currency);

            financeDataUnit.FrozenAmount = amount;
        }
        #endregion
    }
}
