// Plain stand-in for Umbraco 7 (the host program, not served by any registry here), written from the
// TelleNo.Umbraco plug-in's calls. This file: relations between nodes and relation types.
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Core.Models;

namespace Umbraco.Core.Services
{
    public interface IRelationService
    {
        /// <summary>The relation type with this alias, or null.</summary>
        IRelationType GetRelationTypeByAlias(string alias);
        IEnumerable<IRelation> GetAllRelationsByRelationType(RelationType relationType);
        IEnumerable<IRelationType> GetAllRelationTypes();
        /// <summary>Relations of any type whose child is this node.</summary>
        void Save(IRelation relation);
        void Save(IRelationType relationType);
        void Delete(IRelation relation);
    }

    public class RelationService : IRelationService
    {
        public IRelationType GetRelationTypeByAlias(string alias)
        {
            var store = ContentStore.Current;
            lock (store.Sync)
                return store.RelationTypes.FirstOrDefault(t => t.Alias == alias);
        }

        public IEnumerable<IRelation> GetAllRelationsByRelationType(RelationType relationType)
        {
            if (relationType == null)
                throw new ArgumentNullException("relationType");
            var store = ContentStore.Current;
            lock (store.Sync)
                return store.Relations.Where(r => r.RelationType.Id == relationType.Id).Cast<IRelation>().ToList();
        }

        public IEnumerable<IRelationType> GetAllRelationTypes()
        {
            var store = ContentStore.Current;
            lock (store.Sync)
                return store.RelationTypes.Cast<IRelationType>().ToList();
        }

        /// <summary>A new relation (Id 0) is added and gets its id; a stored one is kept as it is.</summary>
        public void Save(IRelation relation)
        {
            var entity = (Relation)relation;
            var store = ContentStore.Current;
            lock (store.Sync)
            {
                if (entity.Id == 0)
                    entity.Id = store.NextRelationId();
                if (!store.Relations.Any(r => r.Id == entity.Id))
                    store.Relations.Add(entity);
            }
        }

        public void Save(IRelationType relationType)
        {
            var entity = (RelationType)relationType;
            var store = ContentStore.Current;
            lock (store.Sync)
            {
                if (entity.Id == 0)
                    entity.Id = store.NextRelationTypeId();
                if (!store.RelationTypes.Any(t => t.Id == entity.Id))
                    store.RelationTypes.Add(entity);
            }
        }

        public void Delete(IRelation relation)
        {
            var store = ContentStore.Current;
            lock (store.Sync)
                store.Relations.RemoveAll(r => r.Id == relation.Id);
        }
    }
}
