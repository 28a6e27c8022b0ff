using System;
using System.Runtime.InteropServices;

namespace Sigma
{
	/// <summary>
	/// Members carry no explicit values, so each code is its position from zero; reordering,
	/// inserting or removing members shifts every later code.
	/// </summary>
	[Guid("1B17DBA4-0323-44C6-B7CF-D52ECF73A400")]
	[TypeIdentifier("d81b8840-7942-4f7b-a329-709ab149b9f6", "Sigma.SigmaItemNotification")]
	public enum SigmaItemNotification
	{
		/// <summary>
		/// Zero, the first item notification code.
		/// </summary>
		sinSelecting,
		
		/// <summary>Для выбранного на данный момент элемента.</summary>
		sinSelected,
		
		/// <summary>Перед удалением элемента с проекта.</summary>
		sinDeleting,
		
		/// <summary>После удаления.</summary>
		sinDeleted,
		
		/// <summary>После создания и вставки в проект нового элемента.</summary>
		sinAdded,
		
		/// <summary>При обновлении.</summary>
		sinRecalc,
		
		/// <summary>
		/// Value 6, after sinRecalc at 5.
		/// </summary>
		sinCalcsum,
		
		sinCustomFieldConflict,
		
		sinRemoving,
		
		/// <summary>Смена позиции в рамках элемента.</summary>
		sinMoved,
		
		/// <summary>Только обновление элемента в дереве представления.</summary>
		sinUpdate,
		
		/// <summary>Обновление представления всего дерева</summary>
		sinUpdateTree,
	}
	
	/// <summary>
	/// Events notifications of SigmaProject.
	/// </summary>
	[Guid("84754041-9493-454F-A7FB-D819942ABFDF")]
	[TypeIdentifier("d81b8840-7942-4f7b-a329-709ab149b9f6", "Sigma.SigmaProjectNotification")]
	public enum SigmaProjectNotification
	{
		/// <summary>Проекст создан.</summary>
		spnInitialized,
		
		/// <summary>Приложение закрывается.</summary>
		spnShutdown,
		
		/// <summary>В данный момент происходит открытие проекта.</summary>
		spnLoading,
		
		/// <summary>Открытие проекта завершено.</summary>
		spnLoaded,
		
		/// <summary>Есть модификации в проекте.</summary>
		spnModified,
		
		/// <summary>Выполняется сохранение.</summary>
		spnSaving,
		
		/// <summary>Проект сохранен.</summary>
		spnSaved,
		
		/// <summary>Если проект восстановлен из резервной копии.</summary>
		spnBackup,
		
		/// <summary>
		/// Value 8; spnBackup is 7.
		/// </summary>
		spnRecovered,
		
		/// <summary>При любых действиях с отчетом (генерация нового, активация другого отчета)</summary>
		spnReporting,
		
		spnValidated,
		
		/// <summary>Переключились на окно активного проекта.</summary>
		spnActivate,
		
		/// <summary>Потеряли фокус активации из окна активного проекта.</summary>
		spnDeactivate,
		
		spnConstantsModified,
		
		/// <summary>
		/// Value 14, counted from spnInitialized at 0.
		/// </summary>
		spnNoobIntro,
		
		/// <summary>Сменил активный дочерний элемент проекта.</summary>
		spnChildItemActivated,
		
		/// <summary>Выполняется пересчет.</summary>
		spnRecalculate,
		
		/// <summary>Проект изменил свой тип.</summary>
		spnProjectType,
		
		spnModify,
		
		/// <summary>
		/// Last project code, 20; new members must be appended after it to keep earlier codes
		/// unchanged.
		/// </summary>
		spnSettingsChanged,
		
	}

}
