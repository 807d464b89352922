using System;
using System.Linq;
using System.Collections.Generic;

using Android.Widget;
using Android.Views;
using Java.Lang;

namespace CYTERIA
{
	/// <summary>
	/// Cell factory.
	/// A generic description for ListView/CollectionView-Cells (basicly similiar to UITableViewCell).
	/// 
	/// As a basic concept, we define CellTypes for any TViewModel -> TCellModel Combination, coupled with
	/// the data-handling for the TCellModel. This CellType is tied to a certain appearance defined by its
	/// method signature on creation: Func&lt;TProvidedViewModel, bool&gt;
	/// </summary>
	public abstract class CellFactory<TItemModel, TViewModel> where TViewModel : IEnumerable<TItemModel> {
		// <summary>
		// To improve readability (not being able to use concrete values) in call-sites regarding RegisterCellType<>, the 
		// defined const value should be used to set the
		// "The type the view controller uses for display."-value.
		// </summary>
		public const string ANY_TYPEKEY = "*";
		public const string GENERIC_REUSE_IDENTIFIER = "generic";
		
		private const int GENERIC_TYPE_IDENTIFIER = 0;
		
		/// <summary>
		/// Maps each reuse key to a view type id, starting at 1; 0 stays reserved for models with
		/// no registered cell.
		/// </summary>
		private SortedDictionary<string, int> _reuseIdentifiers;
		
		public abstract bool ItemSelected(TItemModel listItem, ViewGroup parent, int index);
		
		protected abstract string getDisplayTypeForModel(TItemModel model);
		
		/// <summary>
		/// registerCells is virtual and called from the base constructor, so a subclass's field
		/// initializers run first but its constructor body has not run yet.
		/// </summary>
		public CellFactory ()
		{
			_cellDefinition = new L2Dictionary<Type, string, cellDefinition>();
			_reuseIdentifiers = new SortedDictionary<string, int>();
			
			// should be implemented in subclass.
			// Contains any and all RegisterCells<...,...>(...) for each implementation.
			registerCells();
		}
		
		/// can be override/implemented in subclass, for creating UI sanitisations and setups after any cell did get created
		/// via the cell-factory.
		protected abstract void postCellCreateProcessing(TItemModel model, ViewGroup tableView, View cell);
		/// can be override/implemented in subclass, for updating/mutating the UI after a cell did get updated via the cell-factory.
		protected abstract void postCellUpdateProcessing(TItemModel model, ViewGroup tableView, View cell);
		
		/// mandatory for implementing subclasses. Place .registerCelltype(...) - Calls here.
		protected abstract void registerCells();
		
		private int _reuseType = GENERIC_TYPE_IDENTIFIER;
		
		private int reuseType(string reuseId){
			if(!_reuseIdentifiers.ContainsKey(reuseId)){
				// Ids grow by one per new reuse key, so ViewTypeCount, which is _reuseType + 1,
				// covers 0 through the highest id.
				_reuseIdentifiers[reuseId] = ++_reuseType;
			}
			return _reuseIdentifiers[reuseId];
		}
		
		public void RegisterCelltypeForAnyTypeKey<Modello, CellType>(string reuseKey, Func<TItemModel, int> getHeight, Action<CellType, Modello> updateWithModel)
			where Modello : TItemModel
			where CellType : View
		{
			RegisterCelltype(ANY_TYPEKEY, reuseKey, getHeight, updateWithModel);
		}
		
		public void RegisterCelltype<Modello, CellType>(string[] typeKeys, string reuseKey, Func<TItemModel, int> getHeight, Action<CellType, Modello> updateWithModel)
			where Modello : TItemModel
			where CellType : View
		{
			foreach(var typeKey in typeKeys){
				RegisterCelltype(typeKey, reuseKey, getHeight, updateWithModel);
			}
		}
		
		public void RegisterCelltype<Modello, CellType>(string typeKey, Func<TItemModel, int> getHeight, Action<CellType, Modello> updateWithModel)
			where Modello : TItemModel
			where CellType : View
		{
			// The reuse key defaults to the cell class name, so two type keys using the same cell
			// class share one view type and recycled views.
			RegisterCelltype(typeKey, typeof(CellType).Name, getHeight, updateWithModel);
		}
		
		#region cell def model
		
		class cellDefinition{
			public Type CellType { get; set; }
			public string TypeKey { get; set; }
			public int CellTypeIdentifier { get; set; }
			public Func<TItemModel, int> GetHeight { get; set; }
			public Action<View, TItemModel> UpdateWithModel { get; set; }
		}
		
		private L2Dictionary<Type, string, cellDefinition> _cellDefinition;
		public void RegisterCelltype<Modello, CellType>(string typeKey, string reuseKey, Func<TItemModel, int> getHeight, Action<CellType, Modello> updateWithModel)
			where Modello : TItemModel
			where CellType : View
		{
			// Lookups go by the model's exact runtime type and then by type key; registering the
			// same pair again replaces the earlier definition while the old reuse id stays
			// allocated.
			_cellDefinition[typeof(Modello)][typeKey] = new cellDefinition{
				TypeKey = typeKey,
				CellTypeIdentifier = reuseType(reuseKey),
				GetHeight = getHeight,
				CellType = typeof(CellType),
				UpdateWithModel = (cell, model)=>{
					updateWithModel((CellType)cell, (Modello)model);
				}
			};
		}
		
		protected int getCellTypeForModel(TItemModel model){
			int typeIdent;
			getCellType(model, out typeIdent);
			return typeIdent;
		}
		
		private Type getCellType(TItemModel model, out int reuseKey){
			string requestedType = getDisplayTypeForModel(model);
			// Uses the runtime type, so a model whose subclass was never registered finds no
			// definition even when its base class has one.
			var map = _cellDefinition[model.GetType()];
			reuseKey = GENERIC_TYPE_IDENTIFIER;
			Type type = null;
			if(map.Count > 0){
				// An exact type key match wins over the ANY_TYPEKEY fallback; with neither, view
				// type 0 and a null type are returned.
				if(map.ContainsKey(requestedType)){
					reuseKey = map[requestedType].CellTypeIdentifier;
					type = map[requestedType].CellType;
				}else if(map.ContainsKey(ANY_TYPEKEY)){
					reuseKey = map[ANY_TYPEKEY].CellTypeIdentifier;
					type = map[ANY_TYPEKEY].CellType;
				}
			}
			return type;
		}
		
		#endregion cell def model
		
		private View getCell(TItemModel model, View convertView, ViewGroup parent){
			int key=0;
			var v = convertView;
			if(v == null){
				var type = getCellType(model, out key);
				if(type != null)
					v = type.GetConstructor(new Type[]{typeof(Android.Content.Context)}).Invoke(new object[]{parent.Context}) as View;
				else
					v = new View(parent.Context);
				
				// Only new views run postCellCreateProcessing; recycled convertViews skip it but
				// are still resized and updated below.
				postCellCreateProcessing(model, parent, v);
			}
			
			var cellHeight = CellHeightFor(model);
			v.SetMinimumHeight(cellHeight);
			return v;
		}
		
		#region cell factory. api:
		
		public View GetCellFor(TItemModel model, View convertView, ViewGroup parent){
			var v = getCell(model, convertView, parent);
			
			// Uses the same match order as getCellType, so the update action belongs to the same
			// definition that created the view.
			if(_cellDefinition[model.GetType()].ContainsKey(getDisplayTypeForModel(model))){
				_cellDefinition[model.GetType()][getDisplayTypeForModel(model)].UpdateWithModel(v, model);
			}else if(_cellDefinition[model.GetType()].ContainsKey(ANY_TYPEKEY)){
				_cellDefinition[model.GetType()][ANY_TYPEKEY].UpdateWithModel(v, model);
			}	
			postCellUpdateProcessing(model, parent, v);		
			
			return v;
		}
		
		public void UpdateCellSource(BaseAdapter source){
			if(source is CellFactoryListAdapter){
				(source as CellFactoryListAdapter).Update();
			}
		}
		
		//implement adaptable as well as any tablerow interface
		//this should do all managmend for creating the base-list + persisting all changes to the underlying
		//view-model, as well as cell updates.
		public BaseAdapter CreateCellAdapter(TViewModel source, Func<TItemModel, bool> filterFunc = null, string[] sections = null, int[] sectionsIndex = null){
			return new CellFactoryListAdapter(this, source, filterFunc, sections, sectionsIndex);
		}
		
		/// <summary>
		/// Fills the ListView's List with values from Source.
		/// 
		/// models can be filtered -> models -> CellModel mapping
		/// </summary>
		public void FillWithSource(ListView lv, TViewModel source, Func<TItemModel, bool> filterFunc = null, string[] sections = null, int[] sectionsIndex = null){
			// The adapter is cleared before the new one is set.
			lv.Adapter = (BaseAdapter)null;
			lv.Adapter = (BaseAdapter)CreateCellAdapter(source, filterFunc, sections, sectionsIndex);
			// The adapter implements both listener interfaces, so clicks go to ItemSelected.
			lv.OnItemSelectedListener = lv.Adapter as AdapterView.IOnItemSelectedListener;
			lv.OnItemClickListener = lv.Adapter as AdapterView.IOnItemClickListener;
		}
		
		#endregion
		
		#region default helper functions
		
		public int CellHeightFor(TItemModel model){
			var heightForCell = defaultHeight();
			Func<TItemModel, int> heightFunc = null;
			if(_cellDefinition[model.GetType()].ContainsKey(getDisplayTypeForModel(model))){
				heightFunc = _cellDefinition[model.GetType()][getDisplayTypeForModel(model)].GetHeight;
			}else if(_cellDefinition[model.GetType()].ContainsKey(ANY_TYPEKEY)){
				heightFunc = _cellDefinition[model.GetType()][ANY_TYPEKEY].GetHeight;
			}	
			if(heightFunc != null){
				heightForCell = heightFunc(model);
			}
			return heightForCell;
		}
		/// Default cell height.
		protected virtual int defaultHeight(){
			return 50;
		}
		
		#endregion
		
		#region UI Adapter
		
		private class CellFactoryListAdapter : BaseAdapter<TItemModel>, AdapterView.IOnItemSelectedListener, AdapterView.IOnItemClickListener, ISectionIndexer
		{
			
			private CellFactory<TItemModel, TViewModel> _factory;
			private TViewModel _viewModel;
			
			private IEnumerable<TItemModel> _items;
			private Func<TItemModel, bool> _filterFunction;
			
			private string[] _sections;
			private int[] _sectionsIndex;
			
			public CellFactoryListAdapter (CellFactory<TItemModel, TViewModel> factory, TViewModel viewModel, Func<TItemModel, bool> filterFunction, string[] sections = null, int[] sectionsIndex = null)
			{
				_factory = factory;
				_viewModel = viewModel;
				
				_sections = sections ?? new string[0];
				// A default of one zero entry maps every position to section 0, and
				// GetPositionForSection returns 0 for section 0.
				_sectionsIndex = sectionsIndex ?? new int[1];
				
				_filterFunction = filterFunction;
				if(filterFunction != null){
					// A filtered list is a snapshot, taken here and again on Update; without a
					// filter the live enumerable is read on every access.
					_items = _viewModel.Where(filterFunction).ToList();
				}else{
					_items = _viewModel;
				}
			}
			
			public override int ViewTypeCount {
				get {
					return (_factory._reuseType + 1);
				}
			}
			
			// if view-model (IReplaceOnCollection or observable collection!) gets changed, simple call update
			public void Update()
			{
				if(_filterFunction != null){
					_items = _viewModel.Where(_filterFunction).ToList();
				}
				NotifyDataSetChanged();
			}
			
			public void OnItemClick(AdapterView parent, View view, int position, long id)
			{
				_factory.ItemSelected(this[position], parent, position);
			}
			
			#region implement adapterview.onitemselected
			
			public void OnItemSelected(AdapterView parent, View view, int position, long id)
			{
				// do nothing	
			}
			
			public void OnNothingSelected(AdapterView parent)
			{
				// do nothing	
			}
			#endregion implement onitemselected
			
			#region sectionsIndexer
			
			public Java.Lang.Object[] GetSections()
			{
				// transform strings to java.lang.string, so ListView can understand these.
				var sectionObjectsArray = new Java.Lang.Object[_sections.Length];
				for(int i=0; i < _sections.Length; i++){
					sectionObjectsArray[i] = new Java.Lang.String(_sections[i]);
				}
				return sectionObjectsArray;
			}
			
			public int GetPositionForSection(int section)
			{
				if(_sectionsIndex.Length > section)
					return _sectionsIndex[section];
				else
					return -1;
			}
			
			public int GetSectionForPosition(int position)
			{
				
				// Counts section starts at or before the position, assuming _sectionsIndex is
				// ascending; with starts 0, 5, 9 position 6 gives section 1.
				int prevSection = _sectionsIndex.TakeWhile(si => si <= position).Count()-1;
				
				return System.Math.Max(0, prevSection);
			}
			
			#endregion sectionsIndexer
			
			//these methods DO extensively use the cell model factory! take that into account!
			#region to implement adapter iface
			public override int GetItemViewType (int position)
			{
				//determine which view will be created, dependend of the model the factory could create in first place
				return _factory.getCellTypeForModel(_items.ElementAt(position));
			}
			
			public override long GetItemId (int position)
			{
				// for easier debugging, returning the index position in the context of list itself (as dynamic as possible)
				return position;
			}
			
			public override View GetView (int position, View convertView, ViewGroup parent)
			{
				return _factory.GetCellFor(_items.ElementAt(position), convertView, parent);
			}
			
			public override int Count {
				get {
					// Count and ElementAt enumerate the items on each call unless they are a list,
					// which makes every row lookup linear on an unfiltered enumerable.
					return _items.Count();
				}
			}
			
			public override TItemModel this [int index] {
				get {
					return _items.ElementAt(index);
				}
			}
			#endregion to implement adapter iface
			
	  	}
		
		#endregion
		
	}
}
