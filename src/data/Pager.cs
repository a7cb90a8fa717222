/*
 * Tracks paging state (page number, page size and record count) and derives the row offset and
 * page count from it. Each derived value is cached in a field, where a negative value means
 * "derive again on next read". PageResult bundles a page of records with column lists and also
 * keeps its Pager under the "pager" key of its condition record.
 */
using System;
using System.Collections.Generic;

namespace MidaLia.data
{
    public class Pager
    {
        public Pager()
        {
            this.pageNumber = 1;
            this.pageSize = 20;
        }

        public Pager(int pageNo, int pagesize)
        {

            // Non-positive inputs fall back to page 1 and 20 rows per page.
            this.pageNumber = pageNo > 0 ? pageNo : 1;
            this.pageSize = pagesize > 0 ? pagesize : 20;
        }

        public Pager(int psize)
        {
            this.pageNumber = 1;
            this.pageSize = psize > 0 ? psize : 20;

        }

        /// <summary>
        /// -1 marks the offset as not yet computed. SetOffset can store an explicit offset, which
        /// GetOffset then returns instead of the page arithmetic.
        /// </summary>
        public int pageoffset { get; set; } = -1;

        public Pager SetOffset(int offset)
        {
            this.pageoffset = offset;
            return this;
        }

        /// <summary>
        /// For example, pageNumber 3 and pageSize 20 give offset 40. Once computed, the offset
        /// stays cached until SetPageNumber, SetPageSize or Reset is called.
        /// </summary>
        public int GetOffset()
        {
            if (pageoffset < 0)
                pageoffset = this.pageSize * (this.pageNumber - 1);
            return pageoffset;
        }

        public int GetPageCount()
        {
            // pageCount starts at 0, so it is recomputed here only after SetPageSize or
            // ResetPageCount stored -1. Example: 45 records at 20 per page give Math.Ceiling(2.25)
            // = 3.
            if (pageCount < 0)
                pageCount = (int)Math.Ceiling((double)recordCount / pageSize);
            return pageCount;
        }

        public Pager SetRecordCount(int recordCount)
        {
            // Negative counts are stored as 0.
            this.recordCount = recordCount > 0 ? recordCount : 0;
            this.pageCount = (int)Math.Ceiling((double)recordCount / pageSize);
            return this;
        }

        public int GetPageNumber()
        {
            return pageNumber;
        }

        public int pageNumber { get; set; }

        public int GetPageSize()
        {
            return pageSize;
        }

        public int pageSize { get; set; }

        public int GetRecordCount()
        {
            return recordCount;
        }

        public Pager SetPageNumber(int pn)
        {
            pageNumber = pn;
            // The offset is recomputed at once from the new number and the current size, replacing
            // any value set by SetOffset.
            pageoffset = this.pageSize * (this.pageNumber - 1);
            return this;
        }

        public Pager SetPageSize(int pageSize)
        {
            // The cached offset is dropped, so GetOffset derives it again with the new page size.
            this.pageSize = pageSize > 0 ? pageSize : 20;
            this.pageoffset = -1;
            return ResetPageCount();
        }

        public Pager ResetPageCount()
        {
            pageCount = -1; //设为负值重算分页数据
            return this;
        }

        public bool IsFirst()
        {
            return pageNumber == 1;
        }

        public bool IsLast()
        {
            // With no pages at all, the current page counts as the last.
            if (pageCount == 0)
                return true;
            return pageNumber == pageCount;
        }

        public int pageCount { get; set; }

        public int recordCount { get; set; }

        /// <summary>
        /// 重置页码
        /// </summary>
        public void Reset()
        {
            Reset(true);
        }

        public void Reset(bool isByPageNo)
        {
            if (isByPageNo)
            {
                this.pageoffset = -1;//重置时，将不使用offset，以pageNumber计算

            }
            else
            {
                // This branch leaves the cached offset untouched and only clears the page number
                // to 0.
                pageNumber = 0;

            }
        }
    }


    public class PageResult
    {
        public int StatusCode { get; set; } = 200;

        public List<Record> records { get; set; }

        public List<Dictionary<string, object>> fullcolumns { get; set; }

        public List<Dictionary<string, object>> columns { get; set; }

        public object queryform { get; set; }

        public Pager pager { get; set; }

        public Record condition { get; set; } = new Record();

        /// <summary>
        /// The default Pager goes into condition only; the pager property stays null until SetPager
        /// is called.
        /// </summary>
        public PageResult()
        {
            this.condition = new Record();
            this.condition.Put("pager", new Pager());

        }


        public void SetPager(Pager pager)
        {
            // Keeps condition's "pager" entry and the pager property pointing at the same object.
            if (this.condition == null) this.condition = new Record();
            this.condition.Put("pager", pager);
            this.pager = pager;
        }

    }
}
