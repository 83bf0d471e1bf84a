/*
 * Runs image-node exports with at most three running at once. ExportImgForMapModel turns each
 * image node of a map and its sub-maps into an ImgExportTask and adds it to a waiting queue.
 * Whenever the pool has room, the queue's CollectionChanged handler moves a task into the running
 * pool and starts it. Each time a finished task is removed, the pool's handler starts the next
 * waiting task. All of one export's success and failure callbacks share a single countdown, and
 * the caller's ImgExportFinished delegate runs when it reaches zero.
 */
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Infrastructure.Log;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;

namespace ELLEDEX.Infrastructure
{
    /// <summary>
    /// 图片导出处理器
    /// </summary>
    public class ImgExportProcessor
    {
        /// <summary>
        /// 每次批量导出，最大任务数
        /// </summary>
        private const int MaxConcurrentTasks = 3;
        /// <summary>
        /// While true, the collection handlers and the task callbacks return at once, so tasks that
        /// finish during a cancel neither start queued work nor change the countdown.
        /// </summary>
        private bool isClearing = false;

        /// <summary>
        /// 图片导出队列
        /// </summary>
        private ObservableCollection<ImgExportTask> ImgExportTaskQueue = new ObservableCollection<ImgExportTask>();
        /// <summary>
        /// 图片导出任务池
        /// </summary>
        private ObservableCollection<ImgExportTask> ImgExportTaskPool = new ObservableCollection<ImgExportTask>();

        /// <summary>
        /// Guards both collections and the countdown. Monitor locks are re-entrant, so
        /// GetImgExportTask can lock again when a handler fires inside a locked Add or Remove on
        /// the same thread.
        /// </summary>
        private object locker = new object();
        private static ImgExportProcessor instance;

        private ImgExportProcessor()
        {
            ImgExportTaskQueue.CollectionChanged += ImgExportTaskQueue_CollectionChanged;
            ImgExportTaskPool.CollectionChanged += ImgExportTaskPool_CollectionChanged;
        }

        /// <summary>
        /// Each Remove from the pool, caused by a task finishing, frees a slot, so the next waiting
        /// task is started. The Adds made by GetImgExportTask also raise this event but fail the
        /// Remove check.
        /// </summary>
        private void ImgExportTaskPool_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (isClearing)
            {
                return;
            }
            if (e.Action == NotifyCollectionChangedAction.Remove && ImgExportTaskPool.Count < MaxConcurrentTasks)
            {
                //处理队列中的下一个任务
                ImgExportTask task = GetImgExportTask();
                if (null != task)
                {
                    task.ExportImage2TargetPath();
                }
            }
        }

        /// <summary>
        /// Starts a task at once when one is queued and fewer than three are running; otherwise it
        /// waits until a running task leaves the pool. ExportImage2TargetPath only schedules work
        /// on the thread pool, so this handler does not block the caller.
        /// </summary>
        private void ImgExportTaskQueue_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (isClearing)
            {
                return;
            }
            if (e.Action == NotifyCollectionChangedAction.Add && ImgExportTaskPool.Count < MaxConcurrentTasks)
            {
                //处理队列中的下一个任务
                ImgExportTask task = GetImgExportTask();
                if (null != task)
                {
                    task.ExportImage2TargetPath();
                }
            }
        }

        /// <summary>
        /// Takes the most recently queued task, so waiting tasks run newest first, moves it from
        /// the queue into the pool and returns it; returns null when the queue is empty.
        /// </summary>
        private ImgExportTask GetImgExportTask()
        {
            lock (locker)
            {
                var task = default(ImgExportTask);
                if (ImgExportTaskQueue.Any())
                {
                    task = ImgExportTaskQueue.LastOrDefault();
                }
                if (null != task)
                {
                    //将任务从队列中取出放入任务池
                    if (!ImgExportTaskPool.Contains(task))
                    {
                        ImgExportTaskPool.Add(task);
                    }
                    if (ImgExportTaskQueue.Contains(task))
                    {
                        ImgExportTaskQueue.Remove(task);
                    }
                }
                return task;
            }
        }

        /// <summary>
        /// Creates the instance lazily on the first call; later calls return the same instance.
        /// </summary>
        public static ImgExportProcessor GetInstance()
        {
            if(instance == null)
            {
                instance = new ImgExportProcessor();
            }
            return instance;
        }
        
        /// <summary>
        /// Each target file is named with the node identifier inside rootPath, with no extension
        /// added here. imgExportFinished runs when the last task reports back, on the thread-pool
        /// thread that ran that task. It runs immediately instead when there are no image nodes or
        /// an exception is thrown while the tasks are built.
        /// </summary>
        public void ExportImgForMapModel(ELLEDEX.Business.Model.Map.MapModel mapModel, string rootPath, ImgExportFinished imgExportFinished)
        {
            int imgExportTaskCount;
            try
            {
                if (null == mapModel)
                {
                    return;
                }
                CancelAllTasks(); //先清空所有导出任务
                List<Business.Model.Map.MapModel> allMapModels = mapModel.GetAllMapModel();
                List<ImgExportTask> imgTasks = new List<ImgExportTask>();
                foreach (var map in allMapModels)
                {
                    if (null != map.RootNodeModel)
                    {
                        var allnodes = new ObservableCollection<Business.Model.Node.NodeModel>(map.RootNodeModel.GetAllNodes().Where(s => s.NodeType == MM.Constant.Enums.MMNodeType.Image));
                        foreach (var node in allnodes)
                        {
                            string imgPath = Path.Combine(rootPath, node.Identifier);
                            ImgExportTask imgExportTask = new ImgExportTask();
                            imgExportTask.ImagePath = imgPath;
                            imgExportTask.NodeModel = node;
                            imgTasks.Add(imgExportTask);
                        }
                    }
                }

                if (imgTasks.Any())
                {
                    // The countdown is set to the full count before any task is queued, because
                    // early tasks can start and finish while later ones are still being added.
                    imgExportTaskCount = imgTasks.Count;
                    foreach (var imgExportTask in imgTasks)
                    {
                        // The success and failure callbacks do the same work. Each decrements the
                        // shared countdown and removes its task from the pool, which starts the
                        // next queued task through the pool handler. The callback that brings the
                        // countdown to zero reports completion. Each closure captures the task of
                        // its own iteration.
                        imgExportTask.SucceedCallback = new ImageExportSucceedCallback((node) =>
                        {
                            if (isClearing)
                            {
                                return;
                            }
                            lock (locker)
                            {
                                imgExportTaskCount--;
                                if (ImgExportTaskPool.Contains(imgExportTask))
                                {
                                    ImgExportTaskPool.Remove(imgExportTask);
                                }
                                if (0 == imgExportTaskCount)
                                {
                                    imgExportFinished?.Invoke();
                                }
                            }
                        });
                        imgExportTask.FailedCallback = new ImageExportFailedCallback((node) =>
                        {
                            if (isClearing)
                            {
                                return;
                            }
                            lock (locker)
                            {
                                imgExportTaskCount--;
                                if (ImgExportTaskPool.Contains(imgExportTask))
                                {
                                    ImgExportTaskPool.Remove(imgExportTask);
                                }
                                if (0 == imgExportTaskCount)
                                {
                                    imgExportFinished?.Invoke();
                                }
                            }
                        });
                        // Adding under the lock lets the queue handler start this task immediately
                        // when fewer than three are running.
                        lock (locker)
                        {
                            //把任务添加到队列
                            ImgExportTaskQueue.Add(imgExportTask);
                        }
                    }
                }
                else
                {
                    imgExportFinished?.Invoke();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("文件导出-导出节点图片时出错", ex);
                imgExportFinished?.Invoke();
            }
        }

        /// <summary>
        /// Sets isClearing first so that running tasks finishing during the clear are ignored. It
        /// then empties the queue, signals cancellation to each running task and empties the pool.
        /// Clear raises a Reset notification, which neither handler acts on. isClearing is reset on
        /// both the normal and the exception path.
        /// </summary>
        public void CancelAllTasks()
        {
            isClearing = true;
            try
            {
                lock (locker)
                {
                    ImgExportTaskQueue.Clear();
                    foreach (var item in ImgExportTaskPool)
                    {
                        //取消导出任务
                        item.Cancel();
                    }
                    ImgExportTaskPool.Clear(); // a task cancelled before it ran never calls back to leave the pool
                }
                isClearing = false;
            }
            catch(Exception ex)
            {
                isClearing = false;
                Logger.LogException("取消图片导出任务时出错", ex);
            }
        }

        /// <summary>
        /// Signature of the completion callback passed to ExportImgForMapModel.
        /// </summary>
        public delegate void ImgExportFinished();
    }
}
