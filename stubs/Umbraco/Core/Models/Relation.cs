// Plain stand-in for Umbraco 7 (the host program, not served by any registry here), written from the
// TelleNo.Umbraco plug-in's calls. This file: relations between nodes and their types.
using System;
using Umbraco.Core.Models.EntityBase;

namespace Umbraco.Core.Models
{
    public interface IRelationType : IEntity
    {
        string Alias { get; }
        string Name { get; }
        Guid ParentObjectType { get; }
        Guid ChildObjectType { get; }
    }

    public class RelationType : IRelationType
    {
        public RelationType(Guid childObjectType, Guid parentObjectType, string alias)
        {
            ChildObjectType = childObjectType;
            ParentObjectType = parentObjectType;
            Alias = alias;
            Name = alias;
        }

        /// <summary>0 until the relation type is first saved.</summary>
        public int Id { get; internal set; }
        public string Alias { get; private set; }
        public string Name { get; set; }
        public Guid ParentObjectType { get; private set; }
        public Guid ChildObjectType { get; private set; }
    }

    public interface IRelation : IEntity
    {
        int ParentId { get; }
        int ChildId { get; }
        IRelationType RelationType { get; }
        DateTime CreateDate { get; }
        string Comment { get; set; }
    }

    public class Relation : IRelation
    {
        public Relation(int parentId, int childId, IRelationType relationType)
        {
            ParentId = parentId;
            ChildId = childId;
            RelationType = relationType;
            CreateDate = DateTime.Now;
        }

        /// <summary>0 until the relation is first saved.</summary>
        public int Id { get; internal set; }
        public int ParentId { get; private set; }
        public int ChildId { get; private set; }
        public IRelationType RelationType { get; private set; }
        public DateTime CreateDate { get; private set; }
        public string Comment { get; set; }
    }
}
