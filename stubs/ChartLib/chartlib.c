/*
 * Stand-in for ChartLib.DLL, the third-party scripted chart engine that TSliChart (001) wraps.
 * It is not the engine: it draws nothing and writes no image files. It takes the script lines,
 * keeps the data tables they define ("#NewData name = [text] col, ...", "#Data name",
 * "#ClearData", then one row per line) per slide, selects their points with CL_ChartSelectAll /
 * CL_ChartSelectPoint and hands the selected rows back through CL_ChartGetTableLine, so the
 * chart views and their points table work under Mono. Its one X axis spans the slide's rectangle
 * over the zoom, which CL_SlideMaxZoom sets to the dates in the data, so a point of the window
 * maps to a date. The lines it takes go to the debug log that CL_WorkDebug names. Built as
 * libChartLib.DLL.so, the name Mono looks for DllImport("ChartLib.DLL").
 */
#define _GNU_SOURCE
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

typedef struct { double x1, y1, z1, x2, y2, z2; } TZoom;
typedef struct {
	void *panel_name, *series_name;
	int series, point;
	double X, Y, Z;
	char *text;
	int selected, can_be_selected;
} TPointInfo;
typedef struct {
	int drtype;
	char *filename;
	void *fout;
	int fhandle, x1, y1, x2, y2;
	void *hdc;
	int quality;
} TDrawerDef;

typedef struct {
	char *name, *header;  /* header: ";col1;col2..." */
	char **rows;
	char *selected;
	int n, cap;
} Table;

typedef struct {
	Table *tables;
	int ntables, current;
	double zoom[4];  /* x1, y1, x2, y2 */
	int rect[4];     /* left, top, right, bottom */
} Slide;

static Slide *slides;
static int nslides, drawers;
static char separator = '\t';
static char *line_out;
static FILE *debug_log;
static pthread_mutex_t lock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;

static Slide *slide_at(int slide)
{
	if (slide < 0)
		return NULL;
	if (slide >= nslides) {
		slides = realloc(slides, (slide + 1) * sizeof(Slide));
		memset(slides + nslides, 0, (slide + 1 - nslides) * sizeof(Slide));
		for (int i = nslides; i <= slide; i++)
			slides[i].current = -1;
		nslides = slide + 1;
	}
	return &slides[slide];
}

static void clear_rows(Table *t)
{
	for (int i = 0; i < t->n; i++)
		free(t->rows[i]);
	t->n = 0;
}

static void clear_slide(Slide *s)
{
	for (int i = 0; i < s->ntables; i++) {
		clear_rows(&s->tables[i]);
		free(s->tables[i].rows);
		free(s->tables[i].selected);
		free(s->tables[i].name);
		free(s->tables[i].header);
	}
	free(s->tables);
	memset(s, 0, sizeof *s);
	s->current = -1;
}

static char *trim(char *s)
{
	while (*s == ' ' || *s == '\t')
		s++;
	char *e = s + strlen(s);
	while (e > s && (e[-1] == ' ' || e[-1] == '\t' || e[-1] == '\r' || e[-1] == '\n'))
		*--e = 0;
	return s;
}

static int find_table(Slide *s, const char *name)
{
	for (int i = 0; i < s->ntables; i++)
		if (!strcmp(s->tables[i].name, name))
			return i;
	return -1;
}

/* "#NewData name = [text] col, [text] col, ..." */
static int new_data(Slide *s, char *args)
{
	char *eq = strchr(args, '=');
	if (!eq)
		return -1;
	*eq = 0;
	char *name = trim(args), *header = calloc(strlen(eq + 1) + 2, 1), *save = NULL;
	for (char *col = strtok_r(eq + 1, ",", &save); col; col = strtok_r(NULL, ",", &save)) {
		col = trim(col);
		if (!strncmp(col, "text ", 5))
			col = trim(col + 5);
		strcat(strcat(header, ";"), col);
	}
	int i = find_table(s, name);
	if (i < 0) {
		s->tables = realloc(s->tables, (s->ntables + 1) * sizeof(Table));
		memset(&s->tables[s->ntables], 0, sizeof(Table));
		s->tables[i = s->ntables++].name = strdup(name);
	}
	clear_rows(&s->tables[i]);
	free(s->tables[i].header);
	s->tables[i].header = header;
	s->current = i;
	return 0;
}

/* A data row: fields split by the #Syntax separator, quotes dropped, "???" (empty) left blank. */
static int add_row(Slide *s, const char *line)
{
	if (s->current < 0)
		return -1;
	Table *t = &s->tables[s->current];
	char *row = calloc(strlen(line) + 1, 1), *o = row;
	for (const char *p = line; *p; p++) {
		if (*p == separator)
			*o++ = ';';
		else if (*p != '"' && *p != '\r' && *p != '\n')
			*o++ = *p;
	}
	for (char *q; (q = strstr(row, "???"));)
		memmove(q, q + 3, strlen(q + 3) + 1);
	if (t->n == t->cap) {
		t->cap = t->cap ? t->cap * 2 : 256;
		t->rows = realloc(t->rows, t->cap * sizeof(char *));
		t->selected = realloc(t->selected, t->cap);
	}
	t->selected[t->n] = 0;
	t->rows[t->n++] = row;
	return 0;
}

int CL_DataLine(int *slide, const char *text)
{
	pthread_mutex_lock(&lock);
	char *copy = strdup(text ? text : ""), *line = trim(copy);
	Slide *s = slide_at(*slide);
	int result = 0;
	if (debug_log)
		fprintf(debug_log, "%d: %s\n", *slide, line), fflush(debug_log);
	if (!strncmp(line, "#NewSlide", 9)) {
		*slide = nslides ? nslides : 1;
		slide_at(*slide);
	} else if (!s) {
		result = -1;
	} else if (!strncmp(line, "#NewData", 8)) {
		result = new_data(s, line + 8);
	} else if (!strncmp(line, "#Data ", 6)) {
		result = (s->current = find_table(s, trim(line + 6))) < 0 ? -1 : 0;
	} else if (!strcmp(line, "#ClearData")) {
		if (s->current >= 0)
			clear_rows(&s->tables[s->current]);
	} else if (!strcmp(line, "#DeleteSlide")) {
		clear_slide(s);
	} else if (!strncmp(line, "#Syntax", 7) && strstr(line, "F{")) {
		char *f = strstr(line, "F{") + 2;
		separator = f[0] == '\\' && f[1] == 't' ? '\t' : f[0];
	} else if (*line && *line != '#') {
		result = add_row(s, line);
	}
	free(copy);
	pthread_mutex_unlock(&lock);
	return result;
}

int CL_DataLines(int *slide, const char *lines)
{
	char *copy = strdup(lines ? lines : ""), *save = NULL;
	int result = 0;
	for (char *line = strtok_r(copy, "\n", &save); line; line = strtok_r(NULL, "\n", &save))
		if (CL_DataLine(slide, line) < 0)
			result = -1;
	free(copy);
	return result;
}

/* mode 1 selects, 2 unselects, 3 inverts (TSelectMode). */
static void select_point(Table *t, int row, int mode)
{
	if (row >= 0 && row < t->n)
		t->selected[row] = mode == 1 ? 1 : mode == 2 ? 0 : mode == 3 ? !t->selected[row] : t->selected[row];
}

int CL_ChartSelectAll(int slide, int mode)
{
	pthread_mutex_lock(&lock);
	Slide *s = slide_at(slide);
	for (int i = 0; s && i < s->ntables; i++)
		for (int r = 0; r < s->tables[i].n; r++)
			select_point(&s->tables[i], r, mode);
	pthread_mutex_unlock(&lock);
	return s ? 0 : -1;
}

int CL_ChartSelectPoint(int *slide, TPointInfo *info, int mode)
{
	pthread_mutex_lock(&lock);
	Slide *s = slide_at(*slide);
	int ok = s && info->series >= 0 && info->series < s->ntables;
	if (ok)
		select_point(&s->tables[info->series], info->point, mode);
	pthread_mutex_unlock(&lock);
	return ok ? 0 : -1;
}

/* Next line of the selected points after (series = table, point = row; -1 the header, -2 start). */
int CL_ChartGetTableLine(int slide, TPointInfo *info)
{
	pthread_mutex_lock(&lock);
	Slide *s = slide_at(slide);
	for (int t = info->series < 0 ? 0 : info->series; s && t < s->ntables; t++) {
		Table *tab = &s->tables[t];
		int r = t == info->series ? info->point + 1 : -1;
		if (r == -1) {
			int any = 0;
			for (int i = 0; i < tab->n && !any; i++)
				any = tab->selected[i];
			if (!any)
				continue;
		}
		for (; r < tab->n; r++)
			if (r == -1 || tab->selected[r]) {
				free(line_out);
				line_out = strdup(r < 0 ? tab->header : tab->rows[r]);
				info->series = t;
				info->point = r;
				info->text = line_out;
				info->selected = r >= 0;
				pthread_mutex_unlock(&lock);
				return 1;
			}
	}
	info->text = NULL;
	pthread_mutex_unlock(&lock);
	return 0;
}

/* Date and time as seconds since 1970-01-01; a value <= 0 is no date. */
int CL_UtilSetDatetime(int yyyymmdd, int hhmmss, int *cl_datetime)
{
	struct tm tm = {0};
	tm.tm_year = yyyymmdd / 10000 - 1900;
	tm.tm_mon = yyyymmdd / 100 % 100 - 1;
	tm.tm_mday = yyyymmdd % 100;
	tm.tm_hour = hhmmss / 10000;
	tm.tm_min = hhmmss / 100 % 100;
	tm.tm_sec = hhmmss % 100;
	*cl_datetime = (int)timegm(&tm);
	return 0;
}

int CL_UtilGetDatetime(int cl_datetime, int *yyyymmdd, int *hhmmss)
{
	time_t t = cl_datetime;
	struct tm tm;
	if (cl_datetime <= 0) {
		*yyyymmdd = *hhmmss = 0;
		return -1;
	}
	gmtime_r(&t, &tm);
	*yyyymmdd = (tm.tm_year + 1900) * 10000 + (tm.tm_mon + 1) * 100 + tm.tm_mday;
	*hhmmss = tm.tm_hour * 10000 + tm.tm_min * 100 + tm.tm_sec;
	return 0;
}

int CL_ChartSetZoom(int slide, double x1, double y1, double x2, double y2)
{
	pthread_mutex_lock(&lock);
	Slide *s = slide_at(slide);
	if (s)
		s->zoom[0] = x1, s->zoom[1] = y1, s->zoom[2] = x2, s->zoom[3] = y2;
	pthread_mutex_unlock(&lock);
	return s ? 0 : -1;
}

int CL_ChartGetZoom(int slide, double *x1, double *y1, double *x2, double *y2)
{
	pthread_mutex_lock(&lock);
	Slide *s = slide_at(slide);
	if (s)
		*x1 = s->zoom[0], *y1 = s->zoom[1], *x2 = s->zoom[2], *y2 = s->zoom[3];
	pthread_mutex_unlock(&lock);
	return s ? 0 : -1;
}

int CL_ChartGetMaxZoom(int slide, double *x1, double *y1, double *x2, double *y2)
{
	return CL_ChartGetZoom(slide, x1, y1, x2, y2);
}

/* The X zoom spans the dates ("yyyy/mm/dd hh:mm:ss") of the slide's data. */
int CL_SlideMaxZoom(int slide)
{
	pthread_mutex_lock(&lock);
	Slide *s = slide_at(slide);
	double lo = 0, hi = 0;
	for (int i = 0; s && i < s->ntables; i++)
		for (int r = 0; r < s->tables[i].n; r++)
			for (char *f = s->tables[i].rows[r]; f; f = strchr(f, ';') ? strchr(f, ';') + 1 : NULL) {
				int d[6], v;
				if (sscanf(f, "%d/%d/%d %d:%d:%d", d, d + 1, d + 2, d + 3, d + 4, d + 5) < 6)
					continue;
				CL_UtilSetDatetime(d[0] * 10000 + d[1] * 100 + d[2], d[3] * 10000 + d[4] * 100 + d[5], &v);
				if (!lo || v < lo)
					lo = v;
				if (v > hi)
					hi = v;
			}
	if (s && hi > 0)
		s->zoom[0] = lo, s->zoom[2] = hi;
	pthread_mutex_unlock(&lock);
	return s ? 0 : -1;
}

int CL_SlideSetRect(int slide, int l, int t, int r, int b)
{
	pthread_mutex_lock(&lock);
	Slide *s = slide_at(slide);
	if (s)
		s->rect[0] = l, s->rect[1] = t, s->rect[2] = r, s->rect[3] = b;
	pthread_mutex_unlock(&lock);
	return s ? 0 : -1;
}

int CL_ChartScreenToReal(int slide, int x, int y, double *px, double *py, double *pz)
{
	pthread_mutex_lock(&lock);
	Slide *s = slide_at(slide);
	int ok = s && s->rect[2] > s->rect[0] && s->zoom[2] > s->zoom[0];
	*px = ok ? s->zoom[0] + (s->zoom[2] - s->zoom[0]) * (x - s->rect[0]) / (s->rect[2] - s->rect[0]) : 0;
	*py = *pz = 0;
	pthread_mutex_unlock(&lock);
	return ok ? 0 : -1;
}

/* Window drawers (type 4) are accepted and draw nothing; image files cannot be written. */
int CL_DrawerCreate(TDrawerDef *def) { return def && def->drtype == 4 ? drawers++ : -1; }
int CL_DrawerUpdate(TDrawerDef *def) { return 0; }
int CL_DrawerUse(int drawer) { return 0; }
int CL_DrawerDelete(int drawer) { return 0; }
int CL_DrawerSave(void) { return -1; }

int CL_WorkStart(void) { return 0; }
int CL_WorkFinish(void) { return 0; }
int CL_WorkDebug(const char *filename, void *handler)
{
	pthread_mutex_lock(&lock);
	if (debug_log)
		fclose(debug_log);
	debug_log = filename && *filename ? fopen(filename, "a") : NULL;
	pthread_mutex_unlock(&lock);
	return debug_log ? 0 : -1;
}

int CL_SlideRefresh(int slide) { return 0; }
int CL_SlideDraw(int slide) { return 0; }
int CL_SlideBeginDraw(int slide, int stage) { return 0; }
int CL_SlideContinueDraw(int slide, int stage) { return 0; }
int CL_SlideCallBack(int slide, void *callback, void *recipient) { return 0; }

/* No point lies under the mouse and none is active. */
int CL_ChartDrawPoint(int slide, TPointInfo *info, int stage) { return 0; }
int CL_ChartGetPointInfo(int slide, TPointInfo *info, int what) { info->text = NULL; return -1; }
int CL_ChartSetActivePoint(int slide, TPointInfo *info, int dir) { return -1; }
int CL_ChartGetActivePoint(int slide, TPointInfo *info) { return -1; }

int CL_OnMouseDown(int slide, int x, int y, int buttons) { return 0; }
int CL_OnMouseMove(int slide, int x, int y, int buttons) { return 0; }
int CL_OnMouseUp(int slide, int x, int y, int buttons) { return 1; }
int CL_OnKeyPress(int slide, int keys, int buttons) { return 0; }
