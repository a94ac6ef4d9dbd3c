using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;
using TELTATRO.LingoProjectKit;
using TELTATRO.XliffKit;
using TELTATRO.XmlKit;

namespace TELTATRO.LingoControlsKit
{
    /// <summary>
    /// Displays a dialog as to the status of updating a subject's project
    /// </summary>
    public class ProjectDiffProgressDialog : GenerateDialog
    {
        #region Interface

        /// <summary>
        /// Indicates the number of new files (new delta XLIFFs)
        /// </summary>
        public int NewFiles
        {
            get { return mNewFiles; }
        }
        private int mNewFiles;

        /// <summary>
        /// Indicates the number of files that have changed.
        /// </summary>
        public int DiffFiles
        {
            get { return mDiffFiles; }
        }
        private int mDiffFiles;

        public int NewIndexEntries
        {
            get { return mNewIndexEntries; }
        }
        private int mNewIndexEntries;

        public int NewConceptEntries
        {
            get { return mNewConceptEntries; }
        }
        private int mNewConceptEntries;

        /// <summary>
        /// Describes the activity to be logged.
        /// Subclass implements
        /// </summary>
        protected override string LogDescription
        {
            get
            {
                if ((Project == null) || (NewerOriginalFile == null))
                    return "Updated Lingo project to latest source";

                return string.Format(
                           "Updated {0} with latest changes from {1}",
                           Project.SourceUrl.Name,
                           NewerOriginalFile.Name
                       );
            }
        }

        /// <summary>
        /// Gets report title for this controller's status dialog.
        /// </summary>
        /// <value>The title of the report.</value>
        protected override string ReportTitle
        {
            get
            {
                return "Update Source";
            }
        }


        protected IUrl NewerOriginalFile { get; set; }

        public ProjectDiffProgressDialog(LingoProject currentProject, IUrl updatedVersion, ITranslationMemoryController tm)
        {
            Project = currentProject;
            SourceLanguage = Project.SourceLanguage;
            TargetLanguage = Project.Language;
            NewerOriginalFile = updatedVersion;
            TranslationMemory = tm;
        }

        public override void Do()
        {
            if (this.LackingOffice(NewerOriginalFile))
            {
                return;
            }

            if (this.LackingFrame(NewerOriginalFile))
            {
                return;
            }

            FileSystem fs = new FileSystem();
            fs.ExecContext = this.ExecContext;

            IUrl temporaryFolder = Url.GenerateTemporaryDirectory("LINGODIFF");
            IUrl stagingFolder = NewerOriginalFile.ToFolder();
            // newerOriginalFolder starts as the folder of the updated file but
            // CollectRelevantFiles may repoint it at an unpack or extraction folder. stagingFolder
            // keeps the original so Cleanup can tell whether newerOriginalFolder is a temporary
            // copy that must be deleted.
            IUrl newerOriginalFolder = stagingFolder.Clone();
            IUrl tempSource = temporaryFolder.AddFolder("Source");
            IUrl tempTarget = temporaryFolder.AddFolder("Target");
            LingoProject newProject = null;
            // The context is replaced only after fs took the previous one, so the FileSystem used
            // throughout this run reports through the context that was current when Do was called.
            this.ExecContext = new ExecContext(this);
            // Every exit after this point, including the early returns for nothing to translate,
            // runs Cleanup in the finally block, so the temporary and extraction folders never
            // outlive the run.
            try
            {
                SetProgress(0, 20);

                ExecContext.SetStatus("Updating project...");
                ExecContext.LogStandard("Updating the Lingo project file to the updated source file...");

                // A false result means the new original was an FM file that produced no copy,
                // which is reported as nothing having changed.
                if (!CopyNewOriginalToTemp(fs, NewerOriginalFile, tempSource))
                {
                    ReportNothingToTranslate();
                    return;
                }

                IncProgress(1); // 4

                IUrl tempLingoProject = new Url(temporaryFolder, Project.SourceUrl.Name);
                fs.CopyFile(Project.SourceUrl, tempLingoProject);
                IncProgress(1); // 6
                // copy the current translation over so that existing files will not be deleted.
                CopyCurrentTargetToTemp(fs, tempTarget);
                // The project file must be writable because UpdateLingoProjectFile saves it in
                // place and LingoProject.Create later saves over it.
                fs.SetReadOnly(tempLingoProject, false);
                IncProgress(1); // 9
                IncProgress(1); // 10

                // From this point onwards it is possible that the process has already nothing to do...

                ExecContext.LogStandard("Finding translatable files...");
                ExecContext.SetStatus("Finding translatable files...");

                // Figure out the files that can exist in the project.
                List<IUrl> relevant = CollectRelevantFiles(ref newerOriginalFolder).ToList();

                ExecContext.IncProgress(1); // 15 / 6

                ExecContext.LogStandard("Finding the files that have been deleted...");
                ExecContext.SetStatus("Finding deleted files...");
                List<IUrl> deletedFiles = GetDeletedFiles(newerOriginalFolder, relevant).ToList();
                IncProgress(1); // 17 / 7

                ExecContext.LogStandard("Finding the new and changed files...");
                ExecContext.SetStatus("Finding updated files...");
                List<IUrl> updateFiles = Project.GetUpdateCandidates(newerOriginalFolder, relevant).ToList();
                // Nothing is aborted yet when only the counts are zero; both deleted and updated
                // lists must be empty to stop here.
                if (deletedFiles.Count + updateFiles.Count == 0)
                {
                    ReportNothingToTranslate();
                    return;
                }

                ExecContext.IncProgress(1); // 18 / 8

                ExecContext.LogStandard("Copying the translated project...");
                ExecContext.SetStatus("Copying translation...");

                // Copy relevant files into our temporary source folder.
                Dictionary<IUrl, int> newFiles = new Dictionary<IUrl, int>();
                int translatableFiles = 0;
                foreach (IUrl file in updateFiles)
                {
                    IUrl targetFile;

                    // Ditamaps can be handled a lot faster.
                    if (file.HasExtensionIn("ditamap"))
                    {
                        targetFile = tempSource.AddFile(file.Name);
                        fs.CopyFile(file, targetFile);
                    }
                    else
                    {
                        // Otherwise we have to use SmartCopy.
                        targetFile = SmartCopy(newerOriginalFolder, file, tempSource, true, false, SourceLanguage);
                        // A file that SmartCopy did not copy is skipped and does not count as
                        // translatable.
                        if (targetFile == null)
                            continue;
                    }

                    // Copies do not clone read-only (which they should)
                    if (fs.IsReadOnly(targetFile))
                        fs.SetReadOnly(targetFile, false);

                    // Copy the file over to the staging.
                    IUrl currentTranslation = file.ToReplacedPrefix(newerOriginalFolder, Project.TargetFolder);
                    // Both paths are computed against newerOriginalFolder, so the file must lie
                    // under that root; a file outside it would map to an unexpected location.
                    IUrl targetLocation = file.ToReplacedPrefix(newerOriginalFolder, tempTarget);

                    if (file.HasExtensionIn("book"))
                    {
                        // Book files are copied to the target as well.
                        SmartCopy(newerOriginalFolder, file, tempTarget);
                    }
                    else if (file.HasExtensionIn("ditamap"))
                    {
                        fs.CopyFile(file, targetLocation);
                    }
                    else if (currentTranslation.DoesFileExist())
                    {
                        // We have a parallel file, we copy it.
                        fs.SetReadOnly(currentTranslation, false); // It's basis sources are read only, not the actual file
                        // An existing translation is carried into the staging target so the differ
                        // compares against the current work instead of treating the file as new.
                        fs.CopyFile(currentTranslation, targetLocation);
                    }
                    else
                    {
                        // We have no parallel file, so we really have a new file.
                        newFiles[targetFile] = 0;
                        // Its target copy is written there later, in a new subfolder too.
                        fs.CreateDirectory(targetLocation.ToFolder());
                    }

                    translatableFiles++;
                }

                // Totally empty, or no translatable content
                if (translatableFiles + deletedFiles.Count == 0)
                {
                    UA.ReportException("Unable to find any translatable files in the newer project.");
                    UserAborted = true;
                    return;
                }

                // The live project changes only from here on, once the update goes on: an update that
                // stops above leaves its basis and its source copies as they were.
                // if the original file is different than the base file, 
                // we want the project renamed to the original file...
                // this is so that the original can be used for the "Update Source" command
                IUrl projectWithFilename = Project.SourceProjectFiles.Where(f => f.Name == NewerOriginalFile.Name).FirstOrDefault();
                // The basis project is renamed only when no existing source file already carries
                // the new file's name; if a source with that name exists, the project keeps its
                // name.
                if (projectWithFilename == null)
                {
                    Project.RenameBasisProject(NewerOriginalFile.Name);
                }

                // update the lingo project (which seems the most suitable approach)
                UpdateLingoProjectFile(tempLingoProject, Project.SourceProjectFiles, tempSource.AddFileEscaped(NewerOriginalFile.Name));

                ExecContext.IncProgress(1); // 19 / 9

                // Run them through the segmenter
                ProjectSegmenterController segmenter = new ProjectSegmenterController(tempSource, Project.SourceLanguage);
                segmenter.ExecContext = this.ExecContext;

                ExecContext.LogStandard("Segmenting the newer project...");
                ExecContext.SetStatus("Segmenting...");
                segmenter.Segment();

                ExecContext.IncProgress(1); // 20 / 10

                // Generate the parallel files... Skipping to the generation step as we know all will be new.
                ExecContext.LogStandard("Calculating XLIFFs for the newer project...");
                ExecContext.SetStatus("Making XLIFFs...");
                XliffGeneratorController xgc = new XliffGeneratorController(tempSource, Project.SourceLanguage, Project.Language);
                xgc.ExecContext = this.ExecContext;
                xgc.Generate();

                // Correct the new file data map... sometimes files return 0 segments
                // Some of this is worked around in AddFiles.
                List<IUrl> deNullKeys = newFiles.Keys.ToList();
                // Keys are copied to a list first because newFiles is assigned to inside the loop,
                // and changing a dictionary while enumerating its keys throws.
                for (int i = 0; i < deNullKeys.Count; i++)
                {
                    IUrl f = deNullKeys[i];
                    int cnt;
                    if (segmenter.SegmentedFiles.TryGetValue(f, out cnt))
                    {
                        newFiles[f] = cnt;
                    }
                    else
                    {
                        // We didn't segment it, so maybe we wrote it directly
                        int fromGen = xgc.GeneratedXliffs.Where(x => x.Original.Equals(f)).Select(x => x.Count).FirstOrDefault();
                        // A file that the generator also reports as zero keeps its zero count;
                        // AddFiles is relied on to cope with such entries.
                        if (fromGen != 0)
                        {
                            newFiles[f] = fromGen;
                        }
                    }
                }

                ExecContext.IncProgress(1); // 21 / 11

                // Keep the language-independent parallel cache.
                fs.CopyFileToFolder(Project.CacheUrl, temporaryFolder);

                // Create a new work project at the updates.
                newProject = LingoProject.Create(tempLingoProject);
                // The temporary project's basis becomes the new original, so later update runs
                // compare against this file.
                newProject.SetBasisInformation(new IUrl[] { NewerOriginalFile } );

                // Tags are scanned on the source files in the updated folder, so FilesWithTags
                // keys are paths under that folder, which is why they are remapped further down.
                FileTagScannerController scanner = new FileTagScannerController(updateFiles);
                scanner.ExecContext = this.ExecContext;
                scanner.Scan();
                FilesWithTags = scanner.TaggedFiles;

                // Simulate having added new files.
                if (newFiles.Count > 0)
                {
                    ExecContext.LogStandard("Adding {0} new files...", newFiles.Count);
                    ExecContext.SetStatus("Adding new files...");
                    newProject.AddFiles(newerOriginalFolder, newFiles, scanner.TaggedFiles);
                    foreach (IUrl newFile in newFiles.Select(p => p.Key))
                    {
                        newProject.SetFileDiffStatus(newFile, XmlDiffStatus.New);
                        // As in a new project, a new file has its target copy, which the differ and the applier make.
                        newProject.SetFileProperty(newFile, "Target", XmlNodeWrapper.MakeRelative(newProject.BaseUrl, newFile.ToReplacedPrefix(tempSource, tempTarget)));
                    }
                }

                // The keywords and concepts are read once the new files are in the project, so a new topic's come in too.
                if (newProject.SupportsKeywords)
                {
                    // We will be doing the update in the end, so that the stringmaps are kept.
                    foreach (IUrl srcFile in newProject.SourceProjectFiles)
                    {
                        newProject.UpdateIndexCache(srcFile);
                        newProject.UpdateAlinkCache(srcFile);
                    }
                }

                // Get the difference...
                ProjectDifferController pdc = new ProjectDifferController(Project, newProject);
                ExecContext.LogStandard("Computing differences...");
                ExecContext.SetStatus("Diffing...");
                pdc.ExecContext = this.ExecContext;
                pdc.ComputeDiff();

                ExecContext.IncProgress(1); // 24 / 14

                // Only files with no existing parallel translation count as new; changed files are
                // counted by the differ.
                mNewFiles = newFiles.Count;
                mDiffFiles = pdc.DiffFiles;

                // Apply the difference...
                ExecContext.LogStandard("Applying calculated differences to the translation...");
                ExecContext.SetStatus("Applying differences...");
                ProjectDiffApplierController pdac = new ProjectDiffApplierController(newProject);
                pdac.ExecContext = this.ExecContext;
                pdac.ApplyDiff();

                ExecContext.IncProgress(1); // 25 / 15

                // The cancel button is disabled while files are copied back into the live project
                // and the keyword maps are merged, so a cancel cannot leave the project
                // half-written. Invoke is used because this runs off the UI thread.
                Invoke(new MethodInvoker(DisableCancelButton));

                ExecContext.LogStandard("Copying the updated files back...");
                ExecContext.SetStatus("Copying changes back...");
                // Copy the sources and targets back and save the modified project.
                // Every file the update took (its source copy is in the updated project) comes back, in its subfolder too.
                foreach (LingoProjectFile updated in newProject.Files.Where(f => f.Source != null && f.Target != null && f.Source.DoesFileExist()))
                {
                    SmartCopy(newProject.SourceFolder, updated.Source, Project.SourceFolder, true, false, SourceLanguage);
                    SmartCopy(newProject.TargetFolder, updated.Target, Project.TargetFolder, false, false, TargetLanguage);
                }
                ExecContext.IncProgress(2);

                // before we write out new delta XLIFFs, update the index and concept maps
                // (a project whose topics hold no keywords or no concepts has no such map; each map is updated where it exists,
                // and one the updated project has and the current one lacks comes in and is listed, as a new project's is)
                if (newProject.SupportsKeywords)
                {
                    ExecContext.LogStandard("Updating the keywords...");
                    ExecContext.SetStatus("Updating keywords...");

                    // a "new" file is one where the sources do not exist already,
                    // so we can assume that the keyword map is entirely new too
                    // short-circuiting merging the maps is good for performance
                    // because it allows us to direct-copy the worker keymap map files
                    bool newFileUpdate = DetermineTotalUpdate(newFiles.Keys, Project.CollectSourceFiles(fs), tempSource);
                    if (newProject.IndexMap != null)
                        mNewIndexEntries = UpdateStringMap(newProject, newProject.IndexMap, Project.IndexMap, Project.IndexMapUrl, newFileUpdate, newerOriginalFolder);
                    if (newProject.ConceptMap != null)
                        mNewConceptEntries = UpdateStringMap(newProject, newProject.ConceptMap, Project.ConceptMap, Project.ConceptMapUrl, newFileUpdate, newerOriginalFolder);

                    // it is a lot faster to just copy the cache files than it is to write them all out after the merge
                    if (newFileUpdate)
                    {
                        fs.CopyContents(newProject.DataFolder, Project.DataFolder, "*.*", string.Empty, FileTreeOperation.EntireTree);
                    }
                }

                ExecContext.IncProgress(1); // 26 / 16

                // Cancel is re-enabled once the live project writes that cannot be interrupted are
                // done.
                Invoke(new MethodInvoker(ReenableCancelButton));

                ExecContext.SetStatus("Removing deleted files...");
                ExecContext.SetProgress2(0, deletedFiles.Count);
                foreach (IUrl del in deletedFiles)
                {
                    ExecContext.SetStatus2("Removing {0}...", del.Name);
                    ExecContext.LogStandard("Removing {0}...", del.ToUIString());
                    // Each deleted file is removed from both the live project and the temporary
                    // one, so the saved temporary project, which is copied over the live one
                    // later, does not list the file again.
                    Project.RemoveFile(del);
                    IUrl newDel = del.ToReplacedPrefix(Project.BaseUrl, newProject.BaseUrl);
                    newProject.RemoveFile(newDel);
                    IncProgress2(1);
                }

                // Carry over the tags.
                foreach (KeyValuePair<IUrl, StringList> kvp in FilesWithTags)
                {
                    // The key is remapped from newerOriginalFolder, where the tags were scanned (the
                    // unpack or extraction folder for archive and map sources).
                    IUrl newUrl = kvp.Key.ToReplacedPrefix(newerOriginalFolder, newProject.TargetFolder);
                    // Only if it was not updated.
                    if (!newFiles.ContainsKey(kvp.Key) && !newFiles.ContainsKey(newUrl))
                        newProject.SetFileTagsForFile(newUrl, kvp.Value);
                }

                ExecContext.LogStandard("Deleting the temporary folder...");
                ExecContext.SetStatus("Cleanup...");

                ExecContext.IncProgress(1); // 28 / 17

                // Save the project over the temporary one.
                newProject.Save();

                // If the project is being actively exported, the changes need to go out immediately
                if (newProject.ExportingFolder.DoesDirectoryExist())
                {
                    // Every zip in the export folder is copied under its own name, so several zips
                    // each come across.
                    UrlList bundlesInDestination = fs.CollectFiles(newProject.ExportingFolder, "*.zip");
                    foreach (Url currentBundle in bundlesInDestination)
                    {
                        fs.CopyFileToFolder(currentBundle, Project.ExportingFolder);
                    }

                    UA.ReportWarning("Some of the updated files are currently out for translation." +
                                  " A bundle with the updated versions will be shown momentarily." +
                                  " Please send this to the translators as soon as possible.");

                    fs.SendFile("default", Project.ExportingFolder);
                }

                // Keep the cache file, it has the same name as the target project.
                IUrl tempCache = newProject.CacheUrl;
                newProject.Dispose();


                // Move back lingo project and cache...
                fs.CopyFile(tempLingoProject, Project.SourceUrl);
                fs.CopyFile(tempCache, Project.CacheUrl);
                // The live project reads its file list again, so the memory step below sees the files the update brought in.
                Project.Reload();

                ExecContext.IncProgress(1); // 29 / 18

                // Apply TM to files to be updated
                if (TranslationMemory != null)
                {
                    ExecContext.LogStandard("Applying the translation memory to files treated as new...");
                    ExecContext.SetStatus("Applying TM...");
                    // The TM runs on the live project after the copy back, so suggestions land in
                    // the updated files. 100 is the match threshold.
                    DiffSuggestionController suggester = new DiffSuggestionController(Project, TranslationMemory, 100);
                    suggester.ExecContext = ExecContext;
                    suggester.Process();
                }

                ExecContext.IncProgress(1); // 30 / 19

                ExecContext.LogStandard("Finished updating");
                ExecContext.SetStatus("Updated");
            }
            finally
            {
                // The temporary project is let go of on every exit, a failed or cancelled run too.
                if (newProject != null)
                    newProject.Dispose();
                // Remove the temporary folder from the temp directory.
                Cleanup(fs, newerOriginalFolder, temporaryFolder);
            }
        }

        private bool DetermineTotalUpdate(IEnumerable<IUrl> relevant, IEnumerable<IUrl> oldSources, IUrl relevantBase)
        {
            // The new files' staged paths are mapped onto the project's source folder, so they can be
            // compared with the old sources that already live there.
            IEnumerable<IUrl> relevantSources = relevant.Where(r => r.CouldHaveKeywordsOrConcepts())
                .Select(r => r.ToReplacedPrefix(relevantBase, Project.SourceFolder));
            IEnumerable<IUrl> oldSrcs = oldSources.Where(o => o.CouldHaveKeywordsOrConcepts());
            // An old keyword-capable source missing from the new set (a changed one too) means existing
            // map entries and their translations would be lost by a plain replacement. Note that an empty old set also yields
            // true.
            return oldSrcs.Except(relevantSources).Count() == 0;
        }

        private IEnumerable<IUrl> GetDeletedFiles(IUrl newerOriginalFolder, List<IUrl> newProjectFiles)
        {
            UrlList currentSources = Project.CollectSourceFiles(); // Forces refreshing...
            // A project with a single source file never reports deletions, because its only source
            // is the basis that was just replaced.
            if (currentSources.Count == 1)
            {
                return new IUrl[] {};
            }

            // Internal XLIFFs and skeletons are generated artefacts, not sources, so their absence
            // in the new folder does not mean a deletion. The result is the target-side URL of
            // each missing source that is a project file (a picture's property file is none).
            return currentSources.Where(u => !u.IsInternalXliff() && !u.HasExtensionIn(XliffFile.SkeletonExtension))
                       .Select(u => new { o = u, n = u.ToReplacedPrefix(Project.SourceFolder, newerOriginalFolder) })
                       .Where(a => !a.n.DoesFileExist())
                       .Select(a => Project.GetTargetUrl(a.o))
                       .Where(t => t != null);
        }

        private bool CopyNewOriginalToTemp(FileSystem fs, IUrl updatedOriginal, IUrl tempSource)
        {
            // Books, maps, MIF books and archives are handled later by extraction or unpacking, so
            // nothing is copied here and the call always succeeds.
            if (updatedOriginal.HasExtensionIn("book;ditamap") || updatedOriginal.IsMifBook() || updatedOriginal.IsFileArchive)
            {
                // Don't do any translatability check before extraction or unpacking
                // These might be large and are already supported types
                return true;
            }
            if (updatedOriginal.HasExtensionIn("fm"))
            {
                return SmartCopy(updatedOriginal.ToFolder(), updatedOriginal, tempSource) != null;
            }
            
            // we need to copy the original to the temp
            fs.CopyFileToFolder(updatedOriginal, tempSource);

            // oh, and copy the prop file if this particular file has one
            // this is necessary even with EN-US because sometimes, customers
            // give us a file that is slightly different in strange ways from
            // what we have on file, for whatever reason
            // having the prop file there allows us to find the right basis project
            IUrl originalPropFile = fs.GetFilePropertyFile(NewerOriginalFile);
            if (originalPropFile.DoesFileExist())
            {
                fs.CopyFileToFolder(originalPropFile, tempSource);
            }
            return true;
        }

        /// <summary>
        /// Copies all the current target project files to the temporary staging folder
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="tempTarget"></param>
        private void CopyCurrentTargetToTemp(FileSystem fs, IUrl tempTarget)
        {
            // Copy relevant files into our temporary target folder.
            foreach (IUrl currentTranslation in Project.TargetProjectFiles)
            {
                if (currentTranslation.DoesFileExist())
                {
                    IUrl targetLocation = currentTranslation.ToReplacedPrefix(Project.TargetFolder, tempTarget);
                    // The live translation is made writable before copying, because the copy would
                    // otherwise carry read-only into staging.
                    fs.SetReadOnly(currentTranslation, false);
                    fs.CopyFile(currentTranslation, targetLocation);
                    // oh, and copy the prop file if this particular file has one
                    IUrl currentPropFile = fs.GetFilePropertyFile(currentTranslation);
                    if (currentPropFile.DoesFileExist())
                    {
                        fs.CopyFile(currentPropFile, currentPropFile.ToReplacedPrefix(Project.TargetFolder, tempTarget));
                    }
                }
            }
        }

        private IUrl SmartCopy(IUrl baseFolder, IUrl updated, IUrl newFolder)
        {
            return SmartCopy(baseFolder, updated, newFolder, true, true, SourceLanguage);
        }

        private IUrl SmartCopy(IUrl baseFolder, IUrl updated, IUrl newFolder, bool ignoreXliff, bool leaveExisting, string language)
        {
            CopyProjectController copier = new CopyProjectController(baseFolder, new Url[] {updated.ToUrl()}, newFolder, language, ignoreXliff);
            copier.LeaveExisting = leaveExisting;
            copier.ExecContext = this.ExecContext;
            copier.Copy();
            // The first copied file with the same name or the same extension is taken, so when a
            // copy yields several files of that extension, any of them may be returned. The result
            // is null when nothing matched.
            return copier.CopiedFiles.Where(f => f.Name.Equals(updated.Name) || f.HasExtensionIn(updated.Extension)).FirstOrDefault();
        }

        private void Cleanup(FileSystem fs, IUrl stagingFolder, IUrl temporaryFolder)
        {
            // Remove the temporary folder from the temp directory.
            if (temporaryFolder.DoesDirectoryExist())
                fs.DeleteFolder(temporaryFolder, true);
            // The staging folder is deleted only when it is a temporary unpack or extraction
            // folder; the folder holding the user's original is never deleted.
            if (!stagingFolder.Equals(NewerOriginalFile.ToFolder()))
                fs.DeleteFolder(stagingFolder, true);

            // Clean any extraction artifacts from %TEMP%
            IUrl workTempFolder = temporaryFolder.ToFolder();

            UrlList artifacts = fs.CollectFolders(workTempFolder, "LINGOUNPACK*;MAPPYDIFF*");
            foreach (Url artifact in artifacts)
            {
                fs.DeleteFolder(artifact, true);
            }

        }

        /// <summary>
        /// Brings an index or concept map of the updated project in: taken whole on a total update, else merged into the
        /// current project's map (a new one at currentUrl when the project has none), then listed in the updated project
        /// with its segment count, as a new project's map is; the number of its new entries.
        /// </summary>
        private int UpdateStringMap(LingoProject newProject, LingoStringMap updated, LingoStringMap current, IUrl currentUrl, bool newFileUpdate, IUrl newerOriginalFolder)
        {
            // Merging writes into the current project's map and saves it, so the live
            // project changes here before the project file itself is copied back.
            int segmentCount = newFileUpdate ? updated.Count : MergeStringMap(updated, current ?? new LingoStringMap(currentUrl, updated.Document.DocumentElement.Name));
            newProject.AddFiles(newerOriginalFolder, new [] { new KeyValuePair<IUrl, Int32>(updated.Url, segmentCount) }, null);
            int newEntries = updated.Entries.Where(e => e.DiffStatus == XmlDiffStatus.New).Count();
            if (newEntries == 0)
                newProject.SetFileDiffStatus(updated.Url, XmlDiffStatus.UNKNOWN); // It says OK, so it's likely UNKNOWN... weird
            else
                newProject.SetTranslationStatus(updated.Url, FileTranslationStatus.StatusWithCode("untranslated"));
            return newEntries;
        }

        /// <summary>
        /// Merge two string maps.
        /// </summary>
        /// <param name="updated">Updated map.</param>
        /// <param name="current">Current project map.</param>
        /// <returns>Updated result map. 'current' will be updated and returned. 'updated' will be left alone.</returns>
        private int MergeStringMap(LingoStringMap updated, LingoStringMap current)
        {
            // The current map is modified and saved; the updated map is only read. The count
            // returned is the merged total, not the number of new entries.
            current.MergeMap(updated);
            current.Save();
            return current.Count;
        }

        /// <summary>
        /// Collects a list of relevant files given a base location.
        /// May also return directories.
        /// </summary>
        /// <param name="newRoot">In: Base location to look into. Out: Root location of collected files. May be different from input, as lingo-unpack may be triggered.</param>
        /// <returns>List of candidate files & folders.</returns>
        private IEnumerable<IUrl> CollectRelevantFiles(ref IUrl newRoot)
        {
            if (NewerOriginalFile.IsFileArchive)
            {
                // The unpack folder becomes the root for both the map branch and the
                // file-collection branch below.
                newRoot = UnpackNewPackage();
            }

            if (NewerOriginalFile.HasExtensionIn(FrameLingoProject.TranslationCandidateExtensions))
            {
                // The map extraction replaces newRoot again, so an archive's unpack folder is then
                // left for the prefix-based cleanup of temporary folders.
                return CollectMappyFiles(ref newRoot); //Yes, really return this return statement
            }

            if (NewerOriginalFile.HasExtensionIn("ditamap"))
            {
                return CollectMappyFiles(ref newRoot); //Yes really return this return statement
            }

            // This is all moved back to the plugin from the XliffKit
            string filter;
            FileTreeOperation ops;
            if (Project.HasSubfolders)
            {
                filter = "*.*"; // all...
                ops = FileTreeOperation.EntireTree;
            }
            else
            {
                // Without subfolders, only the source file the update is for (SourceToUpdate) and
                // its property file are collected; the other sources are left as they are.
                filter = string.Format("{0};{0}.props", SourceToUpdate(Project.SourceProjectFiles).Name);
                ops = FileTreeOperation.SingleDirectory;
            }

            // Matching uses forward slashes, so it relies on the URL string form using them.
            // Reports, analyzer, output, version-control folders, Office lock files and backup FM
            // files never count as project content.
            Regex exclusions = new Regex(@"(/Analyzer/|/Project/Reports/|/Output/|/_Meta.xml$|scc$|/\.(svn|hg|cvs|git)/|Thumbs\.db(\.props)?$|Project/Users|\.\w+\.xml$|\.backup\.(mif|fm|book)$|\.svn-base|/~\$.*?\.(docx?|rtfd?|pptx?)$)", RegexOptions.IgnoreCase);

            FileSystem fs = new FileSystem();
            if (!newRoot.IsSpecialFolder)
            {
                // Skip reading directories. MASSIVE runtime cost since a ton of files (up to 150000) are checked. Analysis folders also may have up to 300000 files.
                // We are only getting network location this early so a network re-read is used.
                // this is still somewhat slow:
                // this is the slowest part of the AutomatedUpdating job.
                // the LocalStoreReader is a lot faster.
                fs.SetExcludeFilter2(null); // We need to read the folders.
                // Source-control folders are collected with no filter in place and then added as
                // excluded folders before the filter is set back.
                fs.ExcludeFolders.AppendUnique(fs.CollectFolders(newRoot, LingoProject.SourceControlFolderFilter, FileTreeOperation.EntireTree)); // At least folder exlcusions are done right
                fs.SetExcludeFilter2(LingoProject.SourceControlFolderFilter);
            }

            // The clone gives the evaluator a root of its own; newRoot can still be reassigned
            // through the ref parameter after this point.
            IUrl root = newRoot.Clone(); // Clone to prevent reference issues
            fs.Evaluator =
                delegate(IUrl u)
                {
                    // We return false to get exclusion of the decendant files, true to allow inclusion.
                    if (exclusions.IsMatch(u.ToString()))
                    {
                        return false;
                    }
                    if (u.IsFolderPath)
                    {
                        // Output and Analyzer folders are excluded only directly under the root;
                        // the regex catches deeper matches.
                        if (u.EqualsNormalizedPlain(root.AddFolder("Output")))
                            return false;
                        if (u.EqualsNormalizedPlain(root.AddFolder("Analyzer")))
                            return false;
                        return true;
                    }
                    return true;
                };

            IUrl firstSrc = Project.SourceProjectFiles.First();
            // A Catapult project collects only the root project files plus the Project and Content
            // trees matched by filter; anything else under the root is left out.
            if (firstSrc != null && firstSrc.HasExtensionIn(CatapultProject.FlareExtension))
            {
                // If it's a Catapult project, harvest all of the project-level XML files (HTs, TOCs, and Condition tag sets)

                UrlList xmlFilesInProject = fs.CollectFiles(newRoot, CatapultProject.FlareExtension);
                IUrl projectFolderInUpdatedProject = newRoot.AddFolder("Project");
                xmlFilesInProject.AddRange(fs.CollectFiles(projectFolderInUpdatedProject, filter, FileTreeOperation.EntireTree));
                IUrl contentFolderInUpdatedProject = newRoot.AddFolder("Content");
                xmlFilesInProject.AddRange(fs.CollectFiles(contentFolderInUpdatedProject, filter, FileTreeOperation.EntireTree));

                return xmlFilesInProject;
            }

            return fs.CollectFiles(newRoot, filter, ops);
        }

        private IEnumerable<IUrl> CollectMappyFiles(ref IUrl newRoot)
        {
            Url tempFolder = Url.GenerateTemporaryDirectory("MAPPYDIFF");
            CopyProjectController copier = new LingoProjectKit.CopyProjectController(newRoot, new Url[] {NewerOriginalFile.ToUrl()}, tempFolder, SourceLanguage);
            copier.LeaveExisting = true;
            // The language step is skipped so that the source-language map files are not rewritten
            // during extraction.
            copier.SkipLanguageUpdating = true; // Prevent risk of langresxing the EN-US
            copier.ExecContext = this.ExecContext;
            copier.Copy();

            var relevant = copier.CopiedFiles;
            // The caller's root becomes the extraction folder, so later path mapping and Cleanup
            // treat it as temporary.
            newRoot = tempFolder;

            return relevant;
        }

        private IUrl UnpackNewPackage()
        {
            Url tempFolder = Url.GenerateTemporaryDirectory("LINGOUNPACK");
            using (IFilePackage fp = FileSystem.Shared.OpenReadOnlyPackage(NewerOriginalFile))
            {
                fp.Unpack(tempFolder);
            }
            return tempFolder;
        }

        private void DisableCancelButton()
        {
            EnableCancelButton(false);
        }

        private void ReenableCancelButton()
        {
            EnableCancelButton(true);
        }

        /// <summary>
        /// Updates the given temp xml file to have the new source document
        /// </summary>
        /// <param name="tempLingoProject">temporary Lingo prokject</param>
        /// <param name="oldSources">old sources</param>
        /// <param name="newSource">new sources</param>
        private void UpdateLingoProjectFile(IUrl tempLingoProject, ICollection<IUrl> oldSources, IUrl newSource)
        {
            // maybe not the best algorithm here, but should be good enough
            // find the old source of the same extension as the new source
            List<IUrl> oldSourcesOfSameExtension = oldSources.Where(u => u.Extension == newSource.Extension).ToList();
            // With no source of the same extension the project file is left unchanged. Processing
            // continues after the report.
            if (oldSourcesOfSameExtension.Count == 0)
            {
                UA.ReportException(string.Format("Unable to find a source project similar to {0} to update", newSource.Name));
                return;
            }

            // With several sources of that extension, the one of the new source's name is replaced, else the first.
            IUrl fileToReplace = SourceToUpdate(oldSourcesOfSameExtension);

            XmlDocument doc = new XmlDocument();
            // Clearing the resolver stops the load from fetching external DTDs or entities.
            doc.XmlResolver = null;
            doc.Load(tempLingoProject);
            // The node is found by the relative path "Source/<name>". A project file without that
            // exact attribute gives null, and the SetAttribute call below would then fail.
            XmlNode projectFileNode = doc.DocumentElement.LookupChildWithAttribute("ProjectFile", "Source", string.Format("Source/{0}", fileToReplace.Name));

            // delete the old file so that we do not overwrite it
            if (!fileToReplace.Name.Equals(newSource.Name))
                FileSystem.Shared.Delete(fileToReplace);

            // update XML file
            projectFileNode.SetAttribute("Source", tempLingoProject.ToFolder(), newSource);
            doc.Save(tempLingoProject);
        }

        /// <summary>
        /// The source the newer original updates: the one of its name, else the first.
        /// </summary>
        private IUrl SourceToUpdate(IEnumerable<IUrl> sources)
        {
            return sources.FirstOrDefault(u => u.Name == NewerOriginalFile.Name) ?? sources.First();
        }

        /// <summary>
        /// Throw up the dialog that says there is nothing to translate.
        /// </summary>
        private void ReportNothingToTranslate()
        {
            UA.ReportException("Unable to find any files that have changed.");
            // Cancel silently
            UserAborted = true;
        }
        #endregion
    }


}
