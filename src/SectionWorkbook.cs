/*
 * Shows the workbook one day at a time: completed exercises are loaded sorted by completion date,
 * the chosen day's buttons are built in name order, and the arrows move between days that have
 * completed exercises. The first day shown is the last browsed day when returning from the
 * workbook webview, else the first exercise's date, else today. Every change of day goes through
 * RefreshCalendarDays, which redraws label, list and arrows.
 */
using Boxit.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
public class SectionWorkbook : MonoBehaviour
{
    private DateTime mDateToShow;
    public List<ExerciseItem> mWorkbookExercises = new List<ExerciseItem>();

    public GameObject exerciseButtonTemplate;

    public Text dayLabel;
    public GameObject exercisesListContent;

    public Button buttonPrev;
    public Button buttonNext;
    public ButtonExtension buttonPrevExt;
    public ButtonExtension buttonNextExt;

    public Scrollbar scrollbar;

    private void Start()
    {
        mWorkbookExercises = SaveManager.Instance.GetWorkbookExercisesFromXML();
        mWorkbookExercises = SaveManager.Instance.GetSortedByDateCompleted(mWorkbookExercises);
        if (ContentHandler.Instance.PreviousScreen.Equals("Workbook - Webview"))
        {
            mDateToShow = ContentHandler.Instance.LastBrowsingCahierDay;
        }
        else if (mWorkbookExercises.Count > 0)
        {
            mDateToShow = mWorkbookExercises[0].DateTimeCompleted;
        }
        else {
            mDateToShow = DateTime.Now;
        }
        RefreshCalendarDays();
    }
    
    public void RefreshCalendarDays()
    {
        ContentHandler.Instance.RefreshCurrentScreen();
        SetWorkbookTitle(dayLabel, mDateToShow);
        CleanList(exercisesListContent);
        SetupArrowButton(buttonPrev, buttonPrevExt);
        SetupArrowButton(buttonNext, buttonNextExt);
        GenerateWorkbookPage();
        // Puts the scrollbar back to the same value on every change of day.
        scrollbar.value = 1.0f;
    }

    private DateTime GetNextDate(DateTime currentDate)
    {
        // Sorting ascending first makes this the nearest later day; only calendar dates are
        // compared, so a later time on the same day does not count. Example: days 3, 5 and 9 with
        // 5 shown gives 9.
        return mWorkbookExercises.OrderBy(d => d.DateTimeCompleted).ToList().Find(x => x.DateTimeCompleted.Date - currentDate.Date >= new TimeSpan(1, 0, 0, 0)).DateTimeCompleted;
    }

    private DateTime GetPreviousDate(DateTime currentDate)
    {
        // Takes the first exercise at least one calendar day earlier in the list's stored order,
        // without re-sorting.
        return mWorkbookExercises.Find(x => currentDate.Date - x.DateTimeCompleted.Date >= new TimeSpan(1, 0, 0, 0)).DateTimeCompleted;
    }

    public void SetWorkbookTitle(Text label, DateTime date)
    {
        label.text = DateFrench.ConvertDateToString(date);
    }

    public void SetupArrowButton(Button button, ButtonExtension buttonExt)
    {
        ExerciseItem item = null;

        // Uses the same day tests as GetPreviousDate and GetNextDate, so an arrow is enabled only
        // when its click will find a day to move to.
        if (button == buttonPrev)
        {
            item = mWorkbookExercises.Find(x => mDateToShow.Date - x.DateTimeCompleted.Date >= new TimeSpan(1, 0, 0, 0));
        }
        else if (button == buttonNext)
        {
            item = mWorkbookExercises.Find(x => x.DateTimeCompleted.Date - mDateToShow.Date >= new TimeSpan(1, 0, 0, 0));
        }
        if (item == null)
        {
            if (button.IsInteractable())
            {
                button.interactable = false;
            }
        }
        else
        {
            button.interactable = true;
        }

    }

    public void OnPreviousClicked()
    {
        mDateToShow = GetPreviousDate(mDateToShow);
        RefreshCalendarDays();
    }

    public void OnNextClicked()
    {
        mDateToShow = GetNextDate(mDateToShow);
        RefreshCalendarDays();
    }

    

    public void GenerateWorkbookPage()
    {
        List<ExerciseItem> workBookPageExercises = GetExercisesByDate(mDateToShow);
        workBookPageExercises = SaveManager.Instance.GetSortedByName(workBookPageExercises);
        for (int i = 0; i < workBookPageExercises.Count; i++)
        {
            CreateExerciseButton(workBookPageExercises[i]);
        }
    }

    public void CreateExerciseButton(ExerciseItem exercise)
    {
        // A null path is logged; a path failing the allowed-file check is skipped without a
        // message.
        if (exercise.Filepath != null)
        {
            if (exercise.Filepath.IsAllowedFile()) {
                var instantiation = Instantiate(exerciseButtonTemplate);
                instantiation.transform.SetParent(exercisesListContent.transform, false);
                instantiation.GetComponent<ExerciseButton>().Initialize(exercise, Section.CurrentSection, null);
            }
        }
        else
        {
            Debug.Log("File not found.");
        }
    }

    public void CleanList(GameObject objectList)
    {
        for (int i = 0; i < objectList.transform.childCount; i++)
        {
            Destroy(objectList.transform.GetChild(i).gameObject);
        }
    }

    private List<ExerciseItem> GetExercisesByDate(DateTime date)
    {
        List<ExerciseItem> listByDateExercices = new List<ExerciseItem>();
        for(int i = 0; i < mWorkbookExercises.Count; i++)
        {
            // Dates are compared as year, month and day text, so the time of completion is
            // ignored.
            if(mWorkbookExercises[i].DateTimeCompleted.ToString("yyyy_MM_dd").Equals(date.ToString("yyyy_MM_dd"))){
                listByDateExercices.Add(mWorkbookExercises[i]);
            }
        }
        return listByDateExercices;
    }
}
