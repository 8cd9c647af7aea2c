// Plain stand-in for Umbraco 7 (the host program, not served by any registry here), written from the
// TelleNo.Umbraco plug-in's calls. This file: the event handler type and the arguments of the content
// events (Saved, Trashed, SavedContentType).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Umbraco.Core.Events
{
    public delegate void TypedEventHandler<in TSender, in TEventArgs>(TSender sender, TEventArgs e);

    public class SaveEventArgs<TEntity> : EventArgs
    {
        public SaveEventArgs(IEnumerable<TEntity> savedEntities)
        {
            SavedEntities = savedEntities.ToList();
        }

        public SaveEventArgs(TEntity savedEntity) : this(new[] { savedEntity }) { }

        public IEnumerable<TEntity> SavedEntities { get; private set; }
    }

    public class MoveEventInfo<TEntity>
    {
        public MoveEventInfo(TEntity entity, int newParentId)
        {
            Entity = entity;
            NewParentId = newParentId;
        }

        public TEntity Entity { get; private set; }
        public int NewParentId { get; private set; }
    }

    public class MoveEventArgs<TEntity> : EventArgs
    {
        public MoveEventArgs(IEnumerable<MoveEventInfo<TEntity>> moveInfo)
        {
            MoveInfoCollection = moveInfo.ToList();
        }

        public IEnumerable<MoveEventInfo<TEntity>> MoveInfoCollection { get; private set; }
    }
}
