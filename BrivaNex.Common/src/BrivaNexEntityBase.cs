/*
 * Supplies the audit fields shared by entity classes: who created a record and when, and who last
 * changed it and when. Each setter stores a value only when it differs from the current one.
 */
using System;

namespace BrivaNex.Common
{
    public class BrivaNexEntityBase
    {

       
        /// <summary>
        /// Initializes a new instance of the <see cref="BrivaNexEntityBase"/> class.
        /// </summary>
        public BrivaNexEntityBase()
        {

        }
        /// <summary>
        /// Both dates start at the fixed value set here rather than at DateTime.MinValue, and an
        /// entity keeps that value until a caller assigns one.
        /// </summary>
        protected DateTime m_CreationDate = new DateTime(1900, 1, 1);

        /// <summary>
        /// 创建日期
        /// </summary>
        public DateTime CreationDate
        {
            get { return m_CreationDate; }
            set
            {
                
                    // The field always ends up equal to value: a different value is stored, and an
                    // equal one is already there.
                    if (!m_CreationDate.Equals(value))
                    {
                        m_CreationDate = value;
                    }
                
            }
        }

        protected string m_CreatedBy;

        /// <summary>
        /// 创建人
        /// </summary>
        public string CreatedBy
        {
            get { return m_CreatedBy; }
            set
            {
               
                    // A null field or a different value is stored, and because Equals(null) is
                    // false on a set name, assigning null also clears the name.
                    if (m_CreatedBy == null || !m_CreatedBy.Equals(value))
                    {
                        m_CreatedBy = value;
                    }
                
            }
        }
        protected DateTime m_LastUpdatedDate = new DateTime(1900, 1, 1);

        /// <summary>
        /// 最后修改日期
        /// </summary>
        public DateTime LastUpdatedDate
        {
            get { return m_LastUpdatedDate; }
            set
            {
               
                    if (!m_LastUpdatedDate.Equals(value))
                    {
                        m_LastUpdatedDate = value;
                    }
                
            }
        }

        protected string m_LastUpdatedBy;

        /// <summary>
        /// 最后修改人
        /// </summary>
        public string LastUpdatedBy
        {
            get { return m_LastUpdatedBy; }
            set
            {
                
                    if (m_LastUpdatedBy == null || !m_LastUpdatedBy.Equals(value))
                    {
                        m_LastUpdatedBy = value;
                    }
                
            }
        }

    }
}
