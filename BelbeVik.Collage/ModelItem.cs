/*
 * Gives model items identity by Id: two items with the same non-empty Id are equal and share a
 * hash code, so collection lookups and Remove match by Id.
 */
using System;
using BelbeVik.Common;

namespace BelbeVik.Collage
{
    public class ModelItem : ModelBase
    {
        private string id;
        public string Id
        {
            get { return this.id;  }
            set
            {
                this.id = value;
                this.RaisePropertyChanged("Id");
            }
        }

		public override int GetHashCode()
        {
			if (!string.IsNullOrEmpty(this.Id))
            {
				return this.Id.GetHashCode();
            }
			// Without an Id, both methods fall back to reference identity.
			return base.GetHashCode();
        }

		public override bool Equals(object obj)
		{
			var modelItem = obj as ModelItem;
			if (modelItem != null && !string.IsNullOrEmpty(this.Id))
			{
				return modelItem.Id == Id;
			}
			return base.Equals(obj);
		}
    }
}
