/*
 * Provides a generic service base for one mapped record type T. A subclass supplies the shared
 * BrivaNexDaoUtility and four iBATIS statement ids, and every method here fetches the mapper from
 * Dao and runs the matching statement. The single-record Insert, Update and Delete return what the
 * mapper returns. The list overloads only loop over those virtual methods, so overriding a
 * single-record method also changes the list behaviour. Select, paged Select and SelectOne all
 * share the one select statement and differ only in how many rows they map back.
 */
using BrivaNex.Utility;
using IBatisNet.DataMapper;
using System;
using System.Collections;
using System.Collections.Generic;

namespace BrivaNex.Common
{
    /// <summary>
    /// service层，一些常用方法
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class BrivaNexDomainServiceBase<T>
    {
        /// <summary>
        /// dao层工具类
        /// </summary>
        protected abstract BrivaNexDaoUtility Dao
        {
            get;
        }

        /// <summary>
        /// 插入语句Id
        /// </summary>
        protected abstract string insertCmdId
        {
            get;
        }
        /// <summary>
        /// 删除语句Id
        /// </summary>
        protected abstract string deleteCmdId
        {
            get;
        }
        /// <summary>
        /// 更新语句Id
        /// </summary>
        protected abstract string updateCmdId
        {
            get;
        }
        /// <summary>
        /// 查询语句Id
        /// </summary>
        protected abstract string selectCmdId
        {
            get;
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="paramObject"></param>
        /// <returns></returns>
        protected IList<T> Select(Object paramObject)
        {
            // Dao is read again on each call, so a mapper swapped in with SetSqlMapper is used
            // from the next call on.
            return this.Dao.GetSqlMapper().QueryForList<T>(this.selectCmdId, paramObject);
        }

        protected IList<T> Select(Object paramObject,int skipResults,int maxResults)
        {
            // Paging is left to the mapper: with skipResults 20 and maxResults 10, the first
            // twenty rows are skipped and at most ten are mapped, which gives rows 21 to 30.
            return Dao.GetSqlMapper().QueryForList<T>(selectCmdId, paramObject, skipResults, maxResults);
             
        }
        /// <summary>
        /// 查询单个对象
        /// </summary>
        /// <param name="paramObject"></param>
        /// <returns></returns>
        protected T SelectOne(Object paramObject)
        {
            // Uses the same select statement id as Select, so the parameter object alone decides
            // which row comes back.
            return this.Dao.GetSqlMapper().QueryForObject<T>(this.selectCmdId, paramObject);
        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="paramObject"></param>
        /// <returns>影响行数</returns>
        public  virtual int Update(T paramObject)
        {
            return this.Dao.GetSqlMapper().Update(this.updateCmdId, paramObject);
        }

        public virtual void Update(IList<T> objs)
        {
            // No transaction is begun here, and the Delete and Insert list overloads behave the
            // same way: if one item throws, the loop stops and the items before it have already
            // been sent to the mapper.
            foreach (T one in objs)
            {
                this.Update(one);
            }
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="paramObject"></param>
        /// <returns>影响行数</returns>
        public virtual int Delete(T paramObject)
        {
            return this.Dao.GetSqlMapper().Delete(this.deleteCmdId, paramObject);
        }

        public virtual void Delete(IList<T> objs)
        {
            foreach (T one in objs)
            {
                this.Delete(one);
            }
        }

        /// <summary>
        /// 插入
        /// </summary>
        /// <param name="paramObject"></param>
        /// <returns></returns>
        public virtual object Insert(T paramObject)
        {
            // Returns whatever the mapper's Insert returns for this statement, while the list
            // overload below discards each of these results.
            return this.Dao.GetSqlMapper().Insert(this.insertCmdId, paramObject);
        }

        public virtual void Insert(IList<T> objs)
        {
            foreach (T one in objs)
            {
                this.Insert(one);
            }
        }

        /// <summary>
        /// 异常处理
        /// </summary>
        /// <param name="ex">异常</param>
        public void HandleException(Exception ex)
        {
            // Only logs the message and the stack trace and does not rethrow, so a caller that
            // needs to stop must do so itself.
            BrivaNexLogger.Error(ex.Message + "\r\n" + ex.StackTrace);
        }
     
    }
}
