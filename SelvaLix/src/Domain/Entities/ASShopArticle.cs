/*
 * Maps one row of tblShopArticle by its key alone; assigning a new id records "idShopArticle",
 * while assigning the current value (0 on a fresh object) records nothing.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// One row of tblShopArticle.
    /// </summary>
    public class ASShopArticle : Entity
    {
        public ASShopArticle()
        {
            _tablename = "tblShopArticle";
        }

        private int _idShopArticle;
        [Key]
        [Editable(false)]
        public int idShopArticle { get { return _idShopArticle; } set { if (_idShopArticle != value) { _idShopArticle = value; ChangedAttributes.Add("idShopArticle"); } } }
    }
}
