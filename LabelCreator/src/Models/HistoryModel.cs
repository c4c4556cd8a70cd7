/*
 * Keeps a newest-first list of LabelCreatorText entries, capped at MaxHistoryCount, and raises
 * events as it changes. SetHistory replaces the whole list and raises HistoryChanged.
 * AddHistoryItem and DeleteHistoryItem report single changes through their own events. Trimming
 * drops entries from the end, so the oldest go first.
 */
using LabelCreator.Data;
using System.Collections.Generic;

namespace LabelCreator.Models
{
	public class HistoryModel : IHistoryModel
	{
		public event HistoryChangedHandler HistoryChanged;
		public event HistoryItemDeletedHandler HistoryItemDeleted;
		public event HistoryItemAddedHandler HistoryItemAdded;
		public event HistoryItemUpdatedHandler HistoryItemUpdated;

		private const int DefaultMaxHistory = 500;

		private int maxHistoryCount = DefaultMaxHistory;
		private List<LabelCreatorText> history = new List<LabelCreatorText>();


		public int MaxHistoryCount
		{
			get => this.maxHistoryCount;
			set => SetMaxHistoryCount(value);
		}

		public IEnumerable<LabelCreatorText> History => this.history;

		internal int HistoryCount => this.history.Count;

		public void SetHistory(IEnumerable<LabelCreatorText> history)
		{
			if (history != null)
			{
				this.history = new List<LabelCreatorText>(history);
				RemoveOldHistory();
			}
			else
			{
				this.history = new List<LabelCreatorText>();
			}

			OnHistoryChanged();
		}

		public void AddHistoryItem(LabelCreatorText item)
		{
			if (item == null)
			{
				return;
			}

			if (this.history.Count > 0)
			{
				// Index 0 holds the newest entry. An item whose text matches it replaces it in
				// place and raises only HistoryItemUpdated, so repeated adds of the same text
				// don't grow the list.
				LabelCreatorText lastItem = this.history[0];
				if (item.IsSameText(lastItem))
				{
					this.history[0] = item;
					this.HistoryItemUpdated?.Invoke(this, item);
					return;
				}

				this.history.Insert(0, item);
			}
			else
			{
				this.history.Add(item);
			}

			RemoveOldHistory();
			HistoryItemAdded?.Invoke(this, item);
		}

		private void RemoveOldHistory()
		{
			if (this.history == null || this.MaxHistoryCount == 0)
			{
				return;
			}

			while (this.history.Count > this.MaxHistoryCount)
			{
				this.history.RemoveAt(this.history.Count - 1);
			}
		}

		public void DeleteHistoryItem(LabelCreatorText item)
		{
			if (item == null || this.history.Count == 0)
			{
				return;
			}

			this.history.Remove(item);
			this.HistoryItemDeleted?.Invoke(this, item);
		}

		private void OnHistoryChanged()
		{
			this.HistoryChanged?.Invoke(this);
		}

		private void SetMaxHistoryCount(int value)
		{
			if (this.maxHistoryCount == value)
			{
				return;
			}

			// Zero or negative values fall back to 500. For example, 3 with five entries trims to
			// the newest three.
			this.maxHistoryCount = value <= 0 ? DefaultMaxHistory : value;
			RemoveOldHistory();
		}
	}
}
