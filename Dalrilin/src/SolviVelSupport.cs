using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections;
using System.Data;


namespace Dalrilin
{
    /// <summary>
    /// Classe che contiene gli argomenti passati all'evento DataGridDisableCell
    /// </summary>
    /// <remarks>Utilizzato da grid e gridview.
    /// Contiene unicamente una coordinata riga/colonna ed un EnableValue</remarks>
    public class DataGridDisableCellEventArgs : EventArgs
    {
        private int _column;
        private int _row;
        private bool _enablevalue;

        /// <summary>
        /// Cells start enabled. Handlers set EnableValue to false to disable the cell.
        /// </summary>
        public DataGridDisableCellEventArgs(int row, int col)
        {
            this._row = row;
            this._column = col;
            this._enablevalue = true;
        }

        public int Column
        {
            get { return _column; }
            set { _column = value; }
        }

        public int Row
        {
            get { return _row; }
            set { _row = value; }
        }

        public bool EnableValue
        {
            get { return _enablevalue; }
            set { _enablevalue = value; }
        }
    }

    #region OperationCollection

    /// <summary>
    /// Colezione di operazioni richiamabili da menu o mouse
    /// </summary>
    /// <remarks>
    /// Le operazioni sono funzioni del tipo
    /// void MyFunction() senza alcun argomento.
    /// Le operazioni sono collegate ad un pannello
    /// di un particolare tabcontrol tramite un
    /// array di VisibilityTab. Tutti gli operatori con
    /// visibility in posizione index==true sono visibili
    /// nel tabcontrol "index"
    /// </remarks>
    public class OperationColection : System.Collections.CollectionBase
    {

        /// <summary>
        /// This is a value type, so entries are copied out of the list. Changing an Operation read
        /// from the collection does not update the stored entry.
        /// </summary>
        struct Operation
        {
            public string OpName;
            public OpFunction func;
            public bool[] VisibilityTab;
        }
        // Aggiunge un'operazione
        public virtual void Add(string Name, OpFunction OperationHandler, bool[] VisibilityTab)
        {
            Operation op = new Operation();
            op.OpName = Name;
            op.func = OperationHandler;
            op.VisibilityTab = VisibilityTab;
            // Duplicate names are allowed. The name indexer returns the first match.
            this.List.Add(op);
        }

        // Get an operation by name
        public virtual OpFunction this[String Name]
        {
            get
            {
                foreach (Operation op in this)
                {
                    if (op.OpName == Name)
                        return op.func;
                }
                // A missing name throws rather than returning null.
                throw new DalrilinException("Operaton not found");
            }
        }

        /// <summary>
        /// This function returns an array of bool giving a tab map.
        /// This map could be used to visualize a subset of the operations
        /// defined in this collection.
        /// </summary>
        /// <param name="n">Visibility tab number</param>
        /// <returns>an array of Count bool</returns>
        public bool[] GetVisibilityTab(int n)
        {
            bool[] tab = new bool[this.Count];
            for (int i = 0; i < this.Count; i++)
                tab[i] = ((Operation)this.List[i]).VisibilityTab[n];
            return tab;
        }
    }
    #endregion

    #region GridRows and RowState
    /// <summary>
    /// Colleziona lo stato di ciascuna riga per colorazione, blocco e selezione
    /// </summary>
    /// <remarks>
    /// Utilizzato da grid e gridview.
    /// </remarks>
    public class GridRows
    {
        public RowState[] State;

        public int Count
        {
            get
            {
                // Count is the array length, including slots never explicitly set, which hold the
                // RowState default.
                return this.State.Length;
            }
        }

        public GridRows(int Count)
        {
            this.State = new RowState[Count];
        }

        /// <summary>
        /// Copies the first min(old, new) entries. Growing leaves the new slots at the default
        /// value, and shrinking drops the rows at the end.
        /// </summary>
        public void Resize(int NewSize)
        {
            int idMin = State.Length;
            if (NewSize < State.Length)
                idMin = NewSize;
            RowState[] Resized = new RowState[NewSize];
            for (int i = 0; i < idMin; i++)
                Resized[i] = State[i];
            State = Resized;
        }

        /// <summary>
        /// Each Add copies the whole array, so adding n rows one at a time costs O(n²).
        /// </summary>
        public void Add(RowState NewState)
        {
            int idMax = State.Length;
            this.Resize(idMax + 1);
            State[idMax] = NewState;

        }

        public void SetState(RowState NewState, int StartIndex, int EndIndex)
        {
            // Both bounds are inclusive. EndIndex is clamped to the last row, while a StartIndex
            // at or past the end does nothing. A negative StartIndex is not checked.
            if (StartIndex >= State.Length)
                return;
            if (EndIndex >= State.Length)
                EndIndex = State.Length - 1;
            for (int i = StartIndex; i <= EndIndex; i++)
            {
                State[i] = NewState;
            }
        }

        public void SetState(RowState NewState)
        {
            // Passing Length as the end relies on the clamp to the last index to cover every row.
            SetState(NewState, 0, State.Length);
        }
    }



    /// <summary>
    /// Filter represents a filter on a column
    /// </summary>
    public class Filter
    {
        string _filterstring = "";
        FilterColection mother;


        /// <summary>
        /// Creates a new Filter
        /// </summary>
        /// <param name="mother">The owning collection</param>

        public Filter(FilterColection mother)
        {
            this.mother = mother;
        }


        public string FilterString
        {
            get { return _filterstring; }
            // Every assignment rebuilds the whole combined filter on the DataView, even when the
            // value does not change.
            set { _filterstring = value; mother.Rebuild(); }
        }
    }


    #endregion

    #region FilterColection

    /// <summary>
    /// Colezione di filter per filtrare le colonne nella tabella e mostrare solo un sottoinsieme dei dati
    /// </summary>
    public class FilterColection : System.Collections.CollectionBase
    {
        public DataView mother;

        public FilterColection(DataView mother)
        {
            this.mother = mother;
        }

        /// <summary>
        /// Aggiunge un filter alla collezione
        /// </summary>
        /// <returns></returns>
        public virtual Filter Add()
        {
            // The filter starts empty, so adding it has no effect until FilterString is set.
            Filter f = new Filter(this);

            this.List.Add(f);
            return f;
        }

        public void Rebuild()
        {
            // Non-empty filters are wrapped in parentheses and joined with AND in insertion order,
            // so "A=1" and "B>2 OR C<3" become "(A=1) AND (B>2 OR C<3)". With no non-empty
            // filters, RowFilter is cleared.
            string startfilter = "";

            foreach (Filter filter in this)
            {
                string fil = filter.FilterString;
                if (fil != null && fil != "")
                {
                    if (startfilter != "")
                        startfilter += " AND ";
                    startfilter = startfilter + "(" + fil + ")";
                }

            }

            // Invalid filter syntax throws here, from the FilterString setter that triggered the
            // rebuild.
            mother.RowFilter = startfilter;
        }

    }

    #endregion

}
