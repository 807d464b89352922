/*
 * Maps list items to Android row views for a ListView. Subclasses register, per item runtime type
 * and display-type key, which View class to build, how tall it is and how to fill it; the factory
 * then creates, sizes and fills rows on request. Each registration's reuse key gets a small
 * integer view type, which the nested adapter reports to Android so recycled views match their
 * rows. The adapter reads items by position from the source and caches its count and section
 * layout, reloading both when told to or when the source raises CollectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Android.Widget;
using System.Reflection;
using Android.App;
using Android.Runtime;
using System.Threading;
using System.Collections.Specialized;

namespace CYTERIA
{
	
	public abstract class AbstractCellFactory<TItem>
	{
		/// <summary>
		/// Fallback display-type key: lookups try the model's own display type first and use this
		/// entry only when that is missing.
		/// </summary>
		public const string ANY_DISPLAYTYPE = "*";
		public const string GENERIC_REUSE_IDENTIFIER = "generic";
		/// <summary>
		/// View type 0 is kept for items with no matching registration; reuse keys are numbered
		/// from 1.
		/// </summary>
		private const int GENERIC_TYPE_IDENTIFIER = 0;

		/// <summary>
		/// Reuse key to view-type number; a key seen again keeps its first number.
		/// </summary>
		private SortedDictionary<string, int> _reuseIdentifiers;

		public interface ICustomCell{
			void UpdateWithItem (IEnumerable<TItem> source, TItem item, ViewGroup tableView);
			bool OnSelected (IEnumerable<TItem> source, TItem item, ViewGroup tableView, ref bool shouldUpdate);
		}

		/// <summary>
		/// getCell builds cells by reflection through a public constructor taking only a Context,
		/// so subclasses must keep one.
		/// </summary>
		public abstract class CustomCell : FrameLayout, ICustomCell
		{
			public CustomCell (Android.Content.Context ctx) : base(ctx)
			{
			}
			public abstract void UpdateWithItem (IEnumerable<TItem> source, TItem item, ViewGroup tableView);

			public virtual bool OnSelected (IEnumerable<TItem> source, TItem item, ViewGroup tableView, ref bool shouldUpdate)
			{
				shouldUpdate = false;
				return false;
			}
		}

		/// <summary>
		/// Subclasses implement updateWithItem with the narrower item type; the sealed override
		/// casts, so an item of another type throws InvalidCastException.
		/// </summary>
		public abstract class CustomCell<TInheritedItem> : CustomCell where TInheritedItem: TItem
		{
			protected abstract void updateWithItem(IEnumerable<TItem> source, TInheritedItem item, ViewGroup tableView);
			public CustomCell (Android.Content.Context ctx) : base(ctx)
			{
			}
			public sealed override void UpdateWithItem (IEnumerable<TItem> source, TItem item, ViewGroup tableView)
			{
				updateWithItem(source, (TInheritedItem)item, tableView);
			}
		}



		/// <summary>
		/// Both maps must exist before registerCells runs, since every Register call writes into
		/// them; registerCells runs inside this base constructor, before any derived constructor
		/// body.
		/// </summary>
		public AbstractCellFactory ()
		{
			_cellDefinition = new L2Dictionary<Type, string, cellDefinition> ();
			_reuseIdentifiers = new SortedDictionary<string, int>();
			registerCells ();
		}

		public abstract bool itemSelected (IEnumerable<TItem> source, TItem listItem, View cell, ViewGroup parent, int index, ref bool shouldReloadCell);

		protected abstract string getDisplayTypeForModel (TItem model);

		protected abstract void registerCells ();

		/// <summary>
		/// Runs once per newly built view, not when Android hands back a recycled one.
		/// </summary>
		protected abstract void postCellCreateProcessing (TItem model, ViewGroup tableView, View cell);

		/// <summary>
		/// Runs after every UpdateCell, even when no registration matched the item.
		/// </summary>
		protected abstract void postCellUpdateProcessing (TItem model, ViewGroup tableView, View cell);

		#region Registering cells

		/// <summary>
		/// Reads a CustomCellAttribute declared on CellType itself, since inherit is false. A
		/// caller-supplied getHeight wins over the attribute's Height, and an empty DisplayType
		/// keeps the "*" key. The reuse key is the cell class name.
		/// </summary>
		public void RegisterCustomCell<ItemType, CellType> (Func<TItem, int> getHeight = null) where ItemType : TItem where CellType : View, ICustomCell
		{
			var customCellAttr = typeof(CellType).GetCustomAttributes(false).OfType<CustomCellAttribute>().FirstOrDefault();
			var displayType = ANY_DISPLAYTYPE;
			if (customCellAttr != null) {
				if (getHeight == null) {
					getHeight = (TItem it) => {
						return Application.Context.Dip (customCellAttr.Height);
					};
				}
				if (!string.IsNullOrEmpty (customCellAttr.DisplayType)) {
					displayType = customCellAttr.DisplayType;
				}
			}

			RegisterCelltype<ItemType, CellType> (displayType, typeof(CellType).Name, getHeight, (IEnumerable<TItem> source, CellType cell, ItemType item, ViewGroup tv) => {
				cell.UpdateWithItem (source, (TItem)item, tv);
			});
		}

		private int _reuseType = GENERIC_TYPE_IDENTIFIER;
		/// <summary>
		/// Numbers reuse keys in first-seen order; registering "A", "B", then "A" again yields 1,
		/// 2, 1, leaving _reuseType at 2 and ViewTypeCount at 3.
		/// </summary>
		private int reuseType(string reuseId)
		{
			if (!_reuseIdentifiers.ContainsKey(reuseId))
				_reuseIdentifiers[reuseId] = ++_reuseType;
			return _reuseIdentifiers[reuseId];
		}

		/// <summary>
		/// Overloads taking Action&lt;CellType, ItemType&gt; drop the source and parent view; the
		/// others pass all four arguments on.
		/// </summary>
		public void RegisterCelltypeForAnyTypeKey<ItemType, CellType>(string reuseKey, Func<TItem, int> getHeight, Action<CellType, ItemType> updateWithItem) where ItemType : TItem where CellType : View{
			RegisterCelltype<ItemType, CellType> (ANY_DISPLAYTYPE, reuseKey, getHeight, updateWithItem);
		}
		public void RegisterCelltype<ItemType, CellType>(string[] typeKeys, string reuseKey, Func<TItem, int> getHeight, Action<CellType, ItemType> updateWithItem) where ItemType : TItem where CellType : View{
			foreach (string typeKey in typeKeys) {
				RegisterCelltype<ItemType, CellType> (typeKey, reuseKey, getHeight, updateWithItem);
			}
		}
		public void RegisterCelltype<ItemType, CellType>(string typeKey, Func<TItem, int> getHeight, Action<CellType, ItemType> updateWithItem) where ItemType : TItem where CellType : View{
			// Registered under ItemType, so lookups by an item's runtime type find it.
			RegisterCelltype<ItemType, CellType>(typeKey, typeof(CellType).Name, getHeight, updateWithItem);
		}
		public void RegisterCelltype<ItemType, CellType>(string typeKey, string reuseKey, Func<TItem, int> getHeight, Action<CellType, ItemType> updateWithItem) where ItemType : TItem where CellType : View{
			// The stored delegate casts view and item back to CellType and ItemType, so a
			// mismatched view or item throws InvalidCastException.
			_cellDefinition [typeof(ItemType)] [typeKey] = new cellDefinition () { 
				TypeKey = typeKey,
				CellTypeIdentifier = reuseType(reuseKey),
				GetHeight = getHeight, 
				CellType = typeof(CellType),
				UpdateWithItem = (IEnumerable <TItem> s, View c, TItem i, ViewGroup t) => {
					updateWithItem((CellType)c, (ItemType)i);
				}
			};
		}
		public void RegisterCelltypeForAnyTypeKey<ItemType, CellType>(string reuseKey, Func<TItem, int> getHeight, Action<IEnumerable<TItem>, CellType, ItemType, ViewGroup> updateWithItem) where ItemType : TItem where CellType : View{
			RegisterCelltype<ItemType, CellType> (ANY_DISPLAYTYPE, reuseKey, getHeight, updateWithItem);
		}
		public void RegisterCelltype<ItemType, CellType>(string[] typeKeys, string reuseKey, Func<TItem, int> getHeight, Action<IEnumerable<TItem>, CellType, ItemType, ViewGroup> updateWithItem) where ItemType : TItem where CellType : View{
			foreach(string typeKey in typeKeys){
				RegisterCelltype<ItemType, CellType> (typeKey, reuseKey, getHeight, updateWithItem);
			}
		}
		public void RegisterCelltype<ItemType, CellType>(string typeKey, Func<TItem, int> getHeight, Action<IEnumerable<TItem>, CellType, ItemType, ViewGroup> updateWithItem) where ItemType : TItem where CellType : View{
			RegisterCelltype<ItemType, CellType> (typeKey, typeof(CellType).Name, getHeight, updateWithItem);
		}

		public void RegisterCelltype<ItemType, CellType>(string typeKey, string reuseKey, Func<TItem, int> getHeight, Action<IEnumerable<TItem>, CellType, ItemType, ViewGroup> updateWithItem) where ItemType : TItem where CellType : View{
			_cellDefinition [typeof(ItemType)] [typeKey] = new cellDefinition () { 
				TypeKey = typeKey,
				CellTypeIdentifier = reuseType(reuseKey),
				GetHeight = getHeight, 
				CellType = typeof(CellType),
				UpdateWithItem = (IEnumerable <TItem> s, View c, TItem i, ViewGroup t) => {
					updateWithItem(s, (CellType)c, (ItemType)i, t);
				}
			};
		}
		/// <summary>
		/// One registration. CellType is built by reflection in getCell, CellTypeIdentifier is the
		/// Android view type, and a null GetHeight means defaultHeight.
		/// </summary>
		private class cellDefinition{
			public Type CellType{ get; set; }
			public string TypeKey{ get; set; }
			public int CellTypeIdentifier { get; set;}
			public Func<TItem, int> GetHeight{ get; set; }
			public Action<IEnumerable<TItem>, View, TItem, ViewGroup> UpdateWithItem{ get; set; }
		}

		private L2Dictionary<Type, string, cellDefinition> _cellDefinition;

		protected int getCellTypeForModel(TItem model) {
			int cellType;
			getCellType(model, out cellType);
			return cellType;
		}

		/// <summary>
		/// Tries the model's display type, then "*"; with neither it returns null and leaves
		/// reuseKey at 0. For example, an item with display type "large" and only a "*" entry gets
		/// the "*" cell.
		/// </summary>
		private Type getCellType(TItem model, out int reuseKey){
			var displayType = getDisplayTypeForModel (model);
			var availableCellTypes = _cellDefinition [model.GetType ()];
			reuseKey = GENERIC_TYPE_IDENTIFIER;
			Type cellType = null;
			if (availableCellTypes.Count > 0) {
				if (availableCellTypes.ContainsKey (displayType)) {
					reuseKey = availableCellTypes [displayType].CellTypeIdentifier;
					cellType = availableCellTypes [displayType].CellType;
				} else if (availableCellTypes.ContainsKey (ANY_DISPLAYTYPE)) {
					reuseKey = availableCellTypes [ANY_DISPLAYTYPE].CellTypeIdentifier;
					cellType = availableCellTypes [ANY_DISPLAYTYPE].CellType;
				}
			}
			return cellType;
		}

		/// <summary>
		/// Builds a view only when Android passes no recycled convertView; Android offers recycled
		/// views only from the same view type. An unregistered item gets a plain empty View.
		/// Minimum height is reset on every call because a recycled view may have held an item of
		/// another height.
		/// </summary>
		private View getCell(TItem model, View convertView, ViewGroup parent){
			int cellType = GENERIC_TYPE_IDENTIFIER;
			View cell = convertView;
			if (cell == null) {
				var type = getCellType (model, out cellType);
				if (type != null) {
					cell = type.GetConstructor (new Type[]{ typeof(Android.Content.Context) }).Invoke (new object[]{ parent.Context }) as View;
				} else {
					cell = new View (parent.Context);
				}
				postCellCreateProcessing (model, parent, cell);
			}
			var minHeight = CellHeightFor (model);
			cell.SetMinimumHeight (minHeight);
			
			return cell;
		}
		/// <summary>
		/// Same lookup order as getCellType; with no match the view is left unfilled.
		/// </summary>
		public void UpdateCell (View cell, IEnumerable<TItem> source, TItem item, ViewGroup parent){
			if (_cellDefinition [item.GetType ()].ContainsKey (getDisplayTypeForModel (item))) {
				_cellDefinition [item.GetType ()] [getDisplayTypeForModel (item)].UpdateWithItem (source, cell, item, parent);
			} else if (_cellDefinition [item.GetType ()].ContainsKey (ANY_DISPLAYTYPE)) {
				_cellDefinition [item.GetType ()] [ANY_DISPLAYTYPE].UpdateWithItem (source, cell, item, parent);
			}
			postCellUpdateProcessing (item, parent, cell);
		}
		public View GetCellFor (IEnumerable<TItem> source, TItem item, View convertView, ViewGroup parent){
			var cell = getCell (item, convertView, parent);
			UpdateCell (cell, source, item, parent);
			return cell;
		}

		/// <summary>
		/// Uses the matching entry's GetHeight, else defaultHeight; for example, an entry
		/// registered without a height function gives 50.
		/// </summary>
		public int CellHeightFor (TItem model)
		{
			int height = defaultHeight ();
			Func<TItem, int> getHeight = null;
			if (_cellDefinition [model.GetType ()].ContainsKey (getDisplayTypeForModel (model))) {
				getHeight = _cellDefinition [model.GetType ()] [getDisplayTypeForModel (model)].GetHeight;
			} else if (_cellDefinition [model.GetType ()].ContainsKey (ANY_DISPLAYTYPE)) {
				getHeight = _cellDefinition [model.GetType ()] [ANY_DISPLAYTYPE].GetHeight;
			}
			if (getHeight != null) {
				height = getHeight (model);
			}
			return height;
		}

		protected virtual int defaultHeight ()
		{
			return 50;
		}
		#endregion

		#region TableViewItemSource

		/// <summary>
		/// Only adapters made by CreateCellAdapter are refreshed. Call this after changing a source
		/// that raises no CollectionChanged, since the adapter caches its count.
		/// </summary>
		public void UpdateCellSource (BaseAdapter source)
		{
			if (source is CellFactoryListAdapter) {
				(source as CellFactoryListAdapter).Update ();
			}
		}
		public BaseAdapter CreateCellAdapter (IEnumerable<TItem> source)
		{
			return new CellFactoryListAdapter (this, source);
		}

		public void FillWithSource (ListView lv, IEnumerable<TItem> source)
		{
			// Clearing the adapter first makes the list drop views built for the previous source;
			// the old adapter is disposed, which ends its watch on its source.
			var old = lv.Adapter;
			lv.Adapter = null;
			(old as IDisposable)?.Dispose ();
			lv.Adapter = CreateCellAdapter (source);
			// The adapter handles both events itself; clicks go on to itemSelected.
			lv.OnItemSelectedListener = lv.Adapter as AdapterView.IOnItemSelectedListener;
			lv.OnItemClickListener = lv.Adapter as AdapterView.IOnItemClickListener;
		}

		private class CellFactoryListAdapter : BaseAdapter<TItem>, ISectionIndexer, AdapterView.IOnItemSelectedListener, AdapterView.IOnItemClickListener
		{
			AbstractCellFactory<TItem> _factory;
			IEnumerable<TItem> _source;

			INotifyCollectionChanged notifyCollectionChangedSource {
				get {
					return _source as INotifyCollectionChanged;
				}
			}

			/// <summary>
			/// Section titles and the start position of each; reloadSections rebuilds them together
			/// with _count.
			/// </summary>
			string[] _sections;
			int[] _sectionsIndex;
			int _count;
			public CellFactoryListAdapter (AbstractCellFactory<TItem> factory, IEnumerable<TItem> source)
			{
				_factory = factory;
				_source = source;
				// The constructing thread is taken to be the UI thread; HandleCollectionChanged
				// compares against it.
				_mainThread = Thread.CurrentThread;
				reloadSections ();
				if (notifyCollectionChangedSource != null) {
					notifyCollectionChangedSource.CollectionChanged += HandleCollectionChanged;
				}
			}

			/// <summary>
			/// Android requires each GetItemViewType result to be below this count; ids run from 0
			/// (unregistered) to _reuseType, hence the +1.
			/// </summary>
			public override int ViewTypeCount {
				get {
					return _factory._reuseType + 1;
				}
			}

			public void Update ()
			{
				reloadSections ();
				NotifyDataSetChanged ();
			}

			public void OnItemClick (AdapterView parent, View view, int position, long id)
			{
				bool shouldUpdate = false;
				var item = this [position];
				_factory.itemSelected (_source, item, view, parent, position, ref shouldUpdate);
				// Only the clicked row is refilled, and only when the handler set shouldUpdate.
				if (shouldUpdate)
					_factory.UpdateCell (view, _source, item, parent);
			}

			public void OnItemSelected (AdapterView parent, View view, int position, long id)
			{
			}

			public void OnNothingSelected (AdapterView parent)
			{
			}

			protected override void Dispose (bool disposing)
			{
				base.Dispose (disposing);
				if (notifyCollectionChangedSource != null) {
					notifyCollectionChangedSource.CollectionChanged -= HandleCollectionChanged;
				}
			}

			Thread _mainThread;

			/// <summary>
			/// Reload and notify must run on the UI thread, so changes raised on another thread are
			/// posted to the application's synchronization context and applied later.
			/// </summary>
			void HandleCollectionChanged (object sender, NotifyCollectionChangedEventArgs e)
			{
				Action action = () => {
					reloadSections ();
					NotifyDataSetChanged ();
				};
				
				if (Thread.CurrentThread == _mainThread) {
					action ();
				} else {
					Application.SynchronizationContext.Post (new SendOrPostCallback ((object act) => {
						(act as Action)();
					}), action);
				}
			}

			public Java.Lang.Object[] GetSections ()
			{
				Java.Lang.Object[] ret = new Java.Lang.Object[_sections.Length];
				for (int i = 0; i < _sections.Length; i++) {
					ret [i] = new Java.Lang.String (_sections [i]);
				}
				return ret;
			}

			public int GetPositionForSection (int section)
			{
				if (_sectionsIndex.Length > section) {
					return _sectionsIndex [section];
				} else {
					return -1;
				}
			}

			/// <summary>
			/// Counts section starts at or before position, minus one, so the starts must be
			/// ascending. For example, with starts [0, 3, 5] and position 4, the starts 0 and 3
			/// pass, giving section 1.
			/// </summary>
			public int GetSectionForPosition (int position)
			{
				var section = _sectionsIndex.TakeWhile ((int si) => {
					return si <= position;
				}).Count () - 1;
				return Math.Max (0, section);
			}

			public override int GetItemViewType (int position)
			{
				var source = _source.ElementAt (position);
				return _factory.getCellTypeForModel (source);
			}

			public override long GetItemId (int position)
			{
				return position;
			}

			public override View GetView (int position, View convertView, ViewGroup parent)
			{
				var source = _source.ElementAt (position);
				return _factory.GetCellFor (_source, source, convertView, parent);
			}

			public override int Count {
				get {
					return _count;
				}
			}

			public override TItem this [int index] {
				get {
					return _source.ElementAt (index);
				}
			}

			/// <summary>
			/// Section data comes from ISectionCollection if the source implements it. Otherwise a
			/// string-keyed dictionary gives its keys as titles and running totals as starts (A
			/// with 3 items and B with 2 gives [0, 3]). Failing both, there is one untitled section
			/// at 0.
			/// </summary>
			void reloadSections ()
			{
				_count = _source.Count ();
				if (_source is ISectionCollection) {
					var sc = _source as ISectionCollection;
					_sections = sc.SectionTitles;
					_sectionsIndex = sc.SectionIndexes;
				}else if (_source is IDictionary<string, IEnumerable<TItem>>) {
					var ds = _source as IDictionary<string, IEnumerable<TItem>>;
					_sections = ds.Keys.ToArray ();
					int offset = 0;
					List<int> LOindex = new List<int> ();
					foreach (var sec in _sections) {
						LOindex.Add (offset);
						offset += ds [sec].Count ();
					}
					_sectionsIndex = LOindex.ToArray ();
				} else {
					_sections = new string[]{ "" };
					_sectionsIndex = new int[1]{ 0 };
				}
			}

		}
		#endregion
	}
}
