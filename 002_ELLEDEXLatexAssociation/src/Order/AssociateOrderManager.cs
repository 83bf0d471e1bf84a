/*
 * Keeps one shared instance that runs two front-moving checks on a candidate list.
 * OrderByDescending asks AssociateLatters for an index and moves that candidate to position 0. It
 * then asks AssociateFirst about the reordered list and moves its pick to the front as well, so
 * when both checks hit, AssociateFirst's pick ends up first. The list passed in is reordered in
 * place and also returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ELLEDEX.Business.Model.Basic;

namespace ELLEDEX.LatexAssociation.Order
{
    /// <summary>
    /// 联想顺序管理器
    /// </summary>
    class AssociateOrderManager
    {
        /// <summary>
        /// Created lazily by ShareInstance; the two checker fields belong to that single instance.
        /// </summary>
        private static AssociateOrderManager uniqueInstance;//单例实例
        AssociateLatters associateLatters = new AssociateLatters();
        AssociateFirst associateFirst = new AssociateFirst();
        //构造方法
        private AssociateOrderManager()
        {
        }
        private static readonly object locker = new object();//申明线程锁
        /// <summary>
        /// 静态方法ShareInstance()供外部访问
        /// </summary>
        /// <returns>AssociateOrderManager</returns>
        public static AssociateOrderManager ShareInstance()
        {
            //如果uniqueInstance位null，则实例化
            if (uniqueInstance == null)
            {
                // The second null test inside the lock stops two threads that both saw null from
                // creating two instances.
                lock (locker)
                {
                    //确保线程安全
                    if (uniqueInstance == null)
                    {
                        uniqueInstance = new AssociateOrderManager();
                    }
                }
            }
            return uniqueInstance;
        }

        public List<Associate> OrderByDescending(List<Associate> associates)
        {
            List<Associate> list = associates;
            int index = associateLatters.Check(associates);
            if (index != -1)
            {
                list = moveAssociateFirst(associates, index);
            }

            //首部排序
            index = associateFirst.Check(associates);
            if (index != -1)
            {
                list = moveAssociateFirst(associates, index);
            }
            return list;
        }

        /// <summary>
        /// Removes the item and reinserts it at 0, shifting the items before it down by one:
        /// [A,B,C] with index 2 becomes [C,A,B]. An index at or past the end leaves the list
        /// unchanged.
        /// </summary>
        public List<Associate> moveAssociateFirst(List<Associate> associates, int index)
        {
            if (index >= associates.Count) return associates;
            Associate associate = associates[index];
            associates.RemoveAt(index);
            associates.Insert(0, associate);
            return associates;
        }
    }
}
